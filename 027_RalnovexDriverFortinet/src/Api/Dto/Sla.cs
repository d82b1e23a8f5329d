/*
 * Holds the integer thresholds and link cost factor for one SLA, read from hyphen-separated JSON
 * keys.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;

	/// <inheritdoc />
	public sealed class Sla
	{
		/// <summary>
		/// SLA Id.
		/// </summary>
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("jitter-threshold")]
		public int JitterThreshold { get; set; }

		[JsonProperty("latency-threshold")]
		public int LatencyThreshold { get; set; }

		[JsonProperty("link-cost-factor")]
		public int LinkCostFactor { get; set; }

		[JsonProperty("packet-loss-threshold")]
		public int PacketLossThreshold { get; set; }
	}
}
