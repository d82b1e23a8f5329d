/*
 * Holds the JSON media type string as a constant.
 */
namespace Ralnovex.Driver
{
    public static class MediaType
    {
        public const string Json = "application/json";
    }
}
