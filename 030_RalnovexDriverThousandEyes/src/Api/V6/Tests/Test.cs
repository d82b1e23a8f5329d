/*
 * Common fields of every monitoring test, and the polymorphic entry point for test JSON.
 * JsonSubtypes reads each object's Type property and creates the subclass registered for that
 * value, so lists from TestsApi come back as concrete test types. Type itself is parsed leniently.
 * Flag and date properties use converters for the API's 1/0 and ISO 8601 formats.
 */
using System;
using System.Diagnostics;
using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using JsonSubTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    /// <summary>
    /// The discriminator has to be present in the JSON, which is why TestsApi.AddTestType inserts
    /// it for typed listings before conversion.
    /// </summary>
    [JsonConverter(typeof(JsonSubtypes), "Type")]
    [JsonSubtypes.KnownSubType(typeof(AgentToAgentTest), TestType.AgentToAgent)]
    [JsonSubtypes.KnownSubType(typeof(AgentToServerTest), TestType.AgentToServer)]
    [JsonSubtypes.KnownSubType(typeof(BgpTest), TestType.Bgp)]
    [JsonSubtypes.KnownSubType(typeof(DnsDnsSecTest), TestType.DnsDnsSec)]
    [JsonSubtypes.KnownSubType(typeof(DnsServerTest), TestType.DnsServer)]
    [JsonSubtypes.KnownSubType(typeof(DnsTraceTest), TestType.DnsTrace)]
    [JsonSubtypes.KnownSubType(typeof(FtpServerTest), TestType.FtpServer)]
    [JsonSubtypes.KnownSubType(typeof(HttpServerTest), TestType.HttpServer)]
    [JsonSubtypes.KnownSubType(typeof(PageLoadTest), TestType.PageLoad)]
    [JsonSubtypes.KnownSubType(typeof(SipServerTest), TestType.SipServer)]
    [JsonSubtypes.KnownSubType(typeof(RtpVoiceTest), TestType.Voice)]
    [JsonSubtypes.KnownSubType(typeof(WebTransactionsTest), TestType.WebTransactions)]
    [DebuggerDisplay("[{TestId}] {Type} {TestName}")]
    public class Test
    {
        public Agent[] Agents { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool AlertsEnabled { get; set; }

        public AlertRule[] AlertRules { get; set; }

        public ApiLink[] ApiLinks { get; set; }

        public string CreatedBy { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime CreatedDate { get; set; }

        public string Description { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool Enabled { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool LiveShare { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// Nullable, so a missing or null modification date stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? ModifiedDate { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool SavedEvent { get; set; }

        public SharedWithAccount[] SharedWithAccounts { get; set; }

        public int TestId { get; set; }

        public string TestName { get; set; }

        /// <summary>
        /// Unrecognized type strings become TestType.Unknown instead of throwing, and no subtype is
        /// registered for Unknown.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), TestType.Unknown)]
        public TestType Type { get; set; }
    }
}
