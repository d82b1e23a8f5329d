namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Represents details about upstream and downstream bandwidth limits if configured on network appliance.
    /// </summary>
    public sealed class BandwidthLimitDto
    {
        /// <summary>
        /// Upstream limit in bits per second.
        /// </summary>
        public long? LimitUp { get; set; }

        /// <summary>
        /// Downstream limit in bits per second.
        /// </summary>
        public long? LimitDown { get; set; }
    }
}
