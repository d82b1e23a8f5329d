/*
 * Holds the JSON media type string as a shared constant.
 */
namespace Ralnovex.Driver.Meraki.Api.Common
{
    static class ContentTypes
    {
        public const string ApplicationJson = "application/json";
    }
}
