/*
 * Maps a link health sample to a blip colour by matching its status against a fixed table of exact
 * combinations. A sample must match every field of one row. A raised config-change, link-reset or
 * system-reset flag, or any other mix of state and quality, falls through to Unknown.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public static class SampleExtensions
    {
        public static UplinkBlipColor BlipColor(this LinkHealthSample sample)
        {
            // A null sample throws instead of being reported as Unknown.
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            // The rows exclude each other, because each one pairs a different interface state or
            // LastConfigChange value, so their order does not change the result.
            if (sample.LastConfigChange == 0 &&
                !sample.SampleStatus.ConfigChange &&
                sample.SampleStatus.InterfaceState == InterfaceState.Up &&
                !sample.SampleStatus.LinkReset &&
                sample.SampleStatus.Quality == SampleQuality.Full &&
                !sample.SampleStatus.SystemReset)
            {
                // Up
                return UplinkBlipColor.None;
            }

            // This row differs from the Mustard row only in LastConfigChange being 1 instead of 0.
            if (sample.LastConfigChange == 1 &&
                !sample.SampleStatus.ConfigChange &&
                sample.SampleStatus.InterfaceState == InterfaceState.Unreachable &&
                !sample.SampleStatus.LinkReset &&
                sample.SampleStatus.Quality == SampleQuality.Unreachable &&
                !sample.SampleStatus.SystemReset)
            {
                // SNMP-Failure
                return UplinkBlipColor.Blue;
            }

            if (sample.LastConfigChange == 0 &&
                !sample.SampleStatus.ConfigChange &&
                sample.SampleStatus.InterfaceState == InterfaceState.AdministrativelyDown &&
                !sample.SampleStatus.LinkReset &&
                sample.SampleStatus.Quality == SampleQuality.Full &&
                !sample.SampleStatus.SystemReset)
            {
                // Administratively-Down
                return UplinkBlipColor.Maroon;
            }

            if (sample.LastConfigChange == 0 &&
                !sample.SampleStatus.ConfigChange &&
                sample.SampleStatus.InterfaceState == InterfaceState.Unreachable &&
                !sample.SampleStatus.LinkReset &&
                sample.SampleStatus.Quality == SampleQuality.Unreachable &&
                !sample.SampleStatus.SystemReset)
            {
                // Device-Failure
                return UplinkBlipColor.Mustard;
            }

            if (sample.LastConfigChange == 0 &&
                !sample.SampleStatus.ConfigChange &&
                sample.SampleStatus.InterfaceState == InterfaceState.OperationallyDown &&
                !sample.SampleStatus.LinkReset &&
                sample.SampleStatus.Quality == SampleQuality.Full &&
                !sample.SampleStatus.SystemReset)
            {
                // Operationally-Down
                return UplinkBlipColor.Red;
            }

            // Reached for anything outside the five rows, including any LastConfigChange other
            // than 0 or 1.
            return UplinkBlipColor.Unknown;
        }
    }
}
