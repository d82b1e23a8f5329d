/*
 * DNS trace subtype that gives JsonSubtypes a distinct class to build.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class DnsTraceTest : Test
    {
    }
}
