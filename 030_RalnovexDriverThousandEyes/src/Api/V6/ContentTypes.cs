/*
 * Holds the JSON media type string as an internal constant.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
    internal static class ContentTypes
    {
        public const string ApplicationJson = "application/json";
    }
}
