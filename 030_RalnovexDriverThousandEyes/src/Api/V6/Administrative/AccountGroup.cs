/*
 * Holds one account group as read from the account group list response: its name, numeric Aid,
 * organization name, and flags marking the current and default group.
 */
using System.Diagnostics;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Administrative
{
    /// <summary>
    /// The debugger shows this as, for example, Sales (42); nq drops the quotes.
    /// </summary>
    [DebuggerDisplay("{AccountGroupName,nq} ({Aid,nq})")]
    public sealed class AccountGroup
    {
        public string AccountGroupName { get; set; }

        public int Aid { get; set; }

        public string OrganizationName { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool Current { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool Default { get; set; }
    }
}
