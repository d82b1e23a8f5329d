/*
 * Lists path trace modes; Unknown is the zero default value.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public enum PathTraceMode
    {
        Unknown,
        Classic,
        InSession
    }
}
