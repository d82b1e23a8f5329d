/*
 * Holds one SD-WAN health check from a WAN profile, filled by Newtonsoft.Json through the
 * hyphenated JsonProperty key names. WanProfileHealthCheckResponse uses it as its element type.
 * Numeric settings are plain int, so a key absent from the JSON leaves 0 rather than null, and
 * reference-typed members stay null when absent. The DebuggerDisplay attribute shows only Name and
 * Protocol in the debugger.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    [DebuggerDisplay("Name: {Name} Protocol: {Protocol}")]
    public sealed class WanProfileHealthCheckData
    {
        [JsonProperty("addr-mode")]
        public int AddressMode { get; set; }

        [JsonProperty("diffservcode")]
        public string DifferentiatedServiceCode { get; set; }

        [JsonProperty("dns-match-ip")]
        public string DnsMatchIp { get; set; }

        [JsonProperty("dns-request-domain")]
        public string DnsRequestDomain { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft.Json keeps each element as a JToken (such as a JObject)
        /// that callers must inspect themselves.
        /// </summary>
        [JsonProperty("_dynamicserver")]
        public List<object> DynamicServer { get; set; }

        [JsonProperty("failtime")]
        public int FailTime { get; set; }

        [JsonProperty("ftp-mode")]
        public int FtpMode { get; set; }

        [JsonProperty("ha-priority")]
        public int HaPriority { get; set; }

        /// <summary>
        /// Read through SingleOrListConverter instead of the default list handling; HttpGet beside
        /// it stays a single string.
        /// </summary>
        [JsonProperty("http-agent")]
        [JsonConverter(typeof(SingleOrListConverter))]
        public List<string> HttpAgent { get; set; }

        [JsonProperty("http-get")]
        public string HttpGet { get; set; }

        [JsonProperty("interval")]
        public int Interval { get; set; }

        [JsonProperty("members")]
        public List<string> Members { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("probe-count")]
        public int ProbeCount { get; set; }

        [JsonProperty("probe-packets")]
        public int ProbePackets { get; set; }

        [JsonProperty("probe-timeout")]
        public int ProbeTimeout { get; set; }

        /// <summary>
        /// Stored as the HealthCheckProtocol enum, which names only Unknown (0) and Ping (1).
        /// </summary>
        [JsonProperty("protocol")]
        public HealthCheckProtocol Protocol { get; set; }

        [JsonProperty("quality-measured-method")]
        public int QualityMeasuredMethod { get; set; }

        [JsonProperty("recoverytime")]
        public int RecoveryTime { get; set; }

        [JsonProperty("server")]
        public List<string> Server { get; set; }

        /// <summary>
        /// Elements use the Sla type, so each SLA entry is its own object rather than a flat value.
        /// </summary>
        [JsonProperty("sla")]
        public List<Sla> Sla { get; set; }

        [JsonProperty("sla-fail-log-period")]
        public int SlaFailLogPeriod { get; set; }

        [JsonProperty("sla-pass-log-period")]
        public int SlaPassLogPeriod { get; set; }

        [JsonProperty("system-dns")]
        public int SystemDns { get; set; }

        [JsonProperty("threshold-alert-jitter")]
        public int ThresholdAlertJitter { get; set; }

        [JsonProperty("threshold-alert-latency")]
        public int ThresholdAlertLatency { get; set; }

        [JsonProperty("threshold-alert-packetloss")]
        public int ThresholdAlertPacketLoss { get; set; }

        [JsonProperty("threshold-warning-jitter")]
        public int ThresholdWarningJitter { get; set; }

        [JsonProperty("threshold-warning-latency")]
        public int ThresholdWarningLatency { get; set; }

        [JsonProperty("threshold-warning-packetloss")]
        public int ThresholdWarningPacketLoss { get; set; }

        [JsonProperty("update-cascade-interface")]
        public int UpdateCascadeInterface { get; set; }

        [JsonProperty("update-static-route")]
        public int UpdateStaticRoute { get; set; }
    }
}
