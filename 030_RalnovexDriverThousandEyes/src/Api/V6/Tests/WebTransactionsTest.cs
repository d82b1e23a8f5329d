/*
 * Web transactions subtype; it carries only the inherited Test fields.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class WebTransactionsTest : Test
    {
    }
}
