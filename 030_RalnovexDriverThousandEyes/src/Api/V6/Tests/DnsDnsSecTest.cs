/*
 * Subtype chosen for DnsDnsSec tests; it carries only the common Test fields.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class DnsDnsSecTest : Test
    {
    }
}
