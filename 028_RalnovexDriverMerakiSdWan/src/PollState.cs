/*
 * Holds five settable flags, one per device category, each recording whether that category has
 * been polled.
 */
namespace Ralnovex.Driver.Meraki.SdWan
{
    internal sealed class PollState
    {
        public bool HasPolledCellular { get; set; }

        public bool HasPolledSwitches { get; set; }

        public bool HasPolledTunnels { get; set; }

        public bool HasPolledUplinks { get; set; }

        public bool HasPolledWaps { get; set; }
    }
}
