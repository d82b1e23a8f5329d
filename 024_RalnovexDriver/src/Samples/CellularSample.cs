using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
	/// <summary>
	/// Watch type-specific sample object for watch 'CALC cellular' (e.g interfaceName='CALC cellular', watchSubtype='cellular', sampleType='cellular')
	/// </summary>
	/// <seealso cref="Sample" />
	public sealed class CellularSample : Sample
	{
		public CellularSample()
			: base(WatchType.Cellular)
		{
		}

		/// <summary>Gets or sets the network.</summary>
		/// <value>The name of the network.</value>
		[JsonProperty("network", DefaultValueHandling = DefaultValueHandling.Include)]
		public string Network { get; set; }

		/// <summary>Gets or sets the network type.</summary>
		/// <value>The type of network.</value>
		[JsonProperty("networkType", DefaultValueHandling = DefaultValueHandling.Include), JsonRequired]
		public NetworkType NetworkType { get; set; }

		/// <summary>Gets or sets the RSRP value.</summary>
		/// <value>The RSRP value.</value>
		[JsonProperty("rsrp", DefaultValueHandling = DefaultValueHandling.Include)]
		public int? Rsrp { get; set; }

		/// <summary>Gets or sets the RSRQ value.</summary>
		/// <value>The RSRQ value.</value>
		[JsonProperty("rsrq", DefaultValueHandling = DefaultValueHandling.Include)]
		public int? Rsrq { get; set; }

		/// <summary>Gets or sets the RSSI value.</summary>
		/// <value>The RSSI value.</value>
		[JsonProperty("rssi", DefaultValueHandling = DefaultValueHandling.Include)]
		public int? Rssi { get; set; }

		/// <summary>Gets or sets the SNR value.</summary>
		/// <value>The SNR value.</value>
		[JsonProperty("snr", DefaultValueHandling = DefaultValueHandling.Include)]
		public int? Snr { get; set; }

		/// <summary>Gets or sets the identifier of the tower.</summary>
		/// <value>The identifier of the tower.</value>
		[JsonProperty("towerId", DefaultValueHandling = DefaultValueHandling.Include), JsonRequired]
		public int TowerId { get; set; }
	}
}
