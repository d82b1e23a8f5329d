/*
 * Marker subtype for BGP tests; it adds no fields beyond Test.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class BgpTest : Test
    {
    }
}
