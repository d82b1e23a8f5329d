/*
 * Holds one SD-WAN member's link state and traffic counters. KeyField names 'interface', so
 * list-shaped replies are keyed by that member's value. IsLinkUp and WasDown are ignored by the
 * serializer and keep their defaults after deserializing.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Diagnostics;

	using Newtonsoft.Json;

	[DebuggerDisplay("Link: {Link} Type: {RxBytes} RxBytes: {TxBytes} TxBytes")]
	[KeyField("interface")]
	public sealed class VirtualWanMember
	{
		[JsonProperty("interface")]
		public string Interface { get; set; }

		[JsonProperty("link")]
		public string Link { get; set; }

		[JsonProperty("rx_bandwidth")]
		public long RxBandwidth { get; set; }

		[JsonProperty("rx_bytes")]
		public long RxBytes { get; set; }

		[JsonProperty("state_changed")]
		public long StateChanged { get; set; }

		[JsonProperty("tx_bandwidth")]
		public long TxBandwidth { get; set; }

		[JsonProperty("tx_bytes")]
		public long TxBytes { get; set; }


		[JsonIgnore]
		public bool IsLinkUp { get; set; }

		/// <summary>Determines if link was on before last check down</summary>
		[JsonIgnore]
		public bool WasDown { get; set; }
	}
}
