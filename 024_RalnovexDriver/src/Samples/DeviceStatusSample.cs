using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
	/// <summary>
	/// Watch type-specific sample object for watch 'CALC device-status' (e.g interfaceName='CALC device-status', watchSubtype='device-status', sampleType='device-status')
	/// </summary>
	/// <seealso cref="Sample" />
	public class DeviceStatusSample : Sample
	{
        public DeviceStatusSample()
            : base(WatchType.DeviceStatus)
        {
        }

		/// <summary>Gets or sets the health issue.</summary>
		/// <value>The health issue.</value>
		[JsonProperty("healthIssue", NullValueHandling = NullValueHandling.Ignore)]
		public HealthIssue HealthIssue { get; set; }
	}
}
