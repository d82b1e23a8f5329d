/*
 * HTTP server test subtype that adds the target URL as a string.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class HttpServerTest : Test
    {
        public string Url { get; set; }
    }
}
