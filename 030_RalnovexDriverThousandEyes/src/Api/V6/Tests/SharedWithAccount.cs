/*
 * An account that a test is shared with, identified by id and name.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class SharedWithAccount
    {
        public int Aid { get; set; }

        public string Name { get; set; }
    }
}
