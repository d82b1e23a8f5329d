/*
 * Holds one interface's counters, link flag and IP address. Its JSON property names also form the
 * format list that SystemInterfacesRequest sends, so adding a property widens what is requested.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Diagnostics;

	using Newtonsoft.Json;

	/// <inheritdoc />
	[DebuggerDisplay("Name: {Id} Link: {Link}")]
	public sealed class SystemInterfaces
	{
		[JsonProperty("id")]
	    public string Id { get; set; }

		[JsonProperty("link")]
	    public bool Link { get; set; }

		[JsonProperty("rx_bytes")]
	    public long RxBytes { get; set; }

		[JsonProperty("rx_errors")]
	    public long RxErrors { get; set; }

		[JsonProperty("rx_packets")]
	    public long RxPackets { get; set; }

		[JsonProperty("tx_bytes")]
	    public long TxBytes { get; set; }

		[JsonProperty("ip")]
	    public string IpAddress { get; set; }
	}
}
