/*
 * Subtype for DNS server tests, with no properties of its own.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class DnsServerTest : Test
    {
    }
}
