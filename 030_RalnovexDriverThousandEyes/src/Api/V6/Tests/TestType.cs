/*
 * Enumerates test types, each known member tagged through EnumMember with its lowercase hyphenated
 * wire name; ITestsApi.GetTestsAsync takes one to filter tests.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public enum TestType
    {
        /// <summary>
        /// Unknown carries no EnumMember value and is the zero default, so an unset TestType reads
        /// as Unknown.
        /// </summary>
        Unknown,
        [EnumMember(Value = "agent-to-agent")]
        AgentToAgent,
        [EnumMember(Value = "agent-to-server")]
        AgentToServer,
        [EnumMember(Value = "bgp")]
        Bgp,
        [EnumMember(Value = "dns-dnssec")]
        DnsDnsSec,
        [EnumMember(Value = "dns-server")]
        DnsServer,
        [EnumMember(Value = "dns-trace")]
        DnsTrace,
        [EnumMember(Value = "ftp-server")]
        FtpServer,
        [EnumMember(Value = "http-server")]
        HttpServer,
        [EnumMember(Value = "page-load")]
        PageLoad,
        [EnumMember(Value = "sip-server")]
        SipServer,
        [EnumMember(Value = "voice")]
        Voice,
        [EnumMember(Value = "web-transactions")]
        WebTransactions
    }
}
