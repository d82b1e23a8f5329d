/*
 * Page load subtype with no fields beyond the shared Test ones.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class PageLoadTest : Test
    {
    }
}
