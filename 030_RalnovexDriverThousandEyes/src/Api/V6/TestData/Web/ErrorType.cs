/*
 * Enumerates web test error categories, with None as the zero default and Unknown last.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web
{
    public enum ErrorType
    {
        None,
        Dns,
        Connect,
        Ssl,
        Send,
        Receive,
        Http,
        Content,
        Unknown
    }
}
