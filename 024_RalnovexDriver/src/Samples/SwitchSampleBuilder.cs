/*
 * Builds a SwitchSample through a staged fluent API whose interfaces fix the call order: ForWatch,
 * then On, then WhenPollingFails or any number of ports, then Create. A port opened with WithPort
 * gathers its values into shared port fields until its own Create copies them into a
 * SwitchSampleDetail. WithPortMissing adds a zeroed Down port in one step. The final Create
 * removes duplicate details and adds the status fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Network;

namespace Ralnovex.Driver.Samples
{
    internal sealed class SwitchSampleBuilder : ISwitchBuilderWatchId, ISwitchBuilderDate, ISwitchBuilderState, ISwitchBuilderFinal, ISwitchSampleDetailBuilder
    {
        private const byte maxErrors = 100;
        private const byte maxLoad = 100;
        private const double bitsPerByte = 8;

        private bool buildingPort;
        private InterfaceState interfaceState;
        private SampleQuality quality;
        private DateTime sampleDate;
        private int watchId;

        private int portCount;
        private List<SwitchSampleDetail> portDetails;
        private byte portErrorsPercentage;
        private int portIndex;
        private byte portLoadIn;
        private byte portLoadOut;
        private byte portStability;
        private PortState portState;

        /// <summary>
        /// Two details match when both slot and port numbers match. The hash uses only the port
        /// number, which stays consistent because matching details share it.
        /// </summary>
        private static readonly IEqualityComparer<SwitchSampleDetail> switchSampleDetailComparer = new GenericEqualityComparer<SwitchSampleDetail>(
            (detailA, detailB) => detailA.SlotNumber == detailB.SlotNumber && detailA.PortNumber == detailB.PortNumber, detail => detail.PortNumber);

        /// <summary>
        /// A builder that never calls WhenPollingFails reports an Up interface with full quality.
        /// </summary>
        public SwitchSampleBuilder()
        {
            quality = SampleQuality.Full;
            interfaceState = InterfaceState.Up;
        }

        ISwitchBuilderDate ISwitchBuilderWatchId.ForWatch(int id, int portCount)
        {
            // Watch ids below 1 are rejected, while portCount is stored unchecked.
            if (id < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");
            }

            watchId = id;
            this.portCount = portCount;
            return this;
        }

        ISwitchBuilderState ISwitchBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        ISwitchBuilderFinal ISwitchBuilderState.WhenPollingFails()
        {
            interfaceState = InterfaceState.Unreachable;
            quality = SampleQuality.Unreachable;
            return this;
        }

        ISwitchSampleDetailBuilder ISwitchBuilderState.WithPort(int index)
        {
            if (portDetails == null)
            {
                portDetails = new List<SwitchSampleDetail>();
            }

            // Marks a port as open, so the final Create refuses to finish while a port is half
            // built.
            buildingPort = true;
            portIndex = index;
            return this;
        }

        ISwitchBuilderState ISwitchBuilderState.WithPortMissing(int index)
        {
            // The port fields are shared and not cleared after each port, so a port that skips a
            // With call keeps the previous values. This method zeroes them, which also resets what
            // later ports start from.
            portIndex = index;
            portErrorsPercentage = 0;
            portLoadIn = 0;
            portLoadOut = 0;
            portState = PortState.Down;
            portStability = 0;
            AddSwitchSampleDetails();
            return this;
        }

        ISwitchBuilderState ISwitchSampleDetailBuilder.Create()
        {
            // Move to the next port.
            AddSwitchSampleDetails();
            buildingPort = false;
            return this;
        }

        ISwitchSampleDetailBuilder ISwitchSampleDetailBuilder.WithErrors(long totalErrors, long totalPackets)
        {
            // Integer percentage of errors per packet, capped at 100. Example: 3 errors in 200
            // packets gives 300 / 200 = 1. No packets or no errors gives 0.
            var errorsPercentage = totalPackets > 0 && totalErrors > 0 ? totalErrors * 100 / totalPackets : 0;
            portErrorsPercentage = errorsPercentage > maxErrors ? maxErrors : (byte) errorsPercentage;
            return this;
        }

        ISwitchSampleDetailBuilder ISwitchSampleDetailBuilder.WithStability(byte stability)
        {
            portStability = stability;
            return this;
        }

        ISwitchSampleDetailBuilder ISwitchSampleDetailBuilder.WithState(PortState state)
        {
            portState = state;
            return this;
        }

        ISwitchSampleDetailBuilder ISwitchSampleDetailBuilder.WithTraffic(long receivedBytes, long sentBytes, Speed speed, TimeSpan interval)
        {
            // A missing down or up speed falls back to 10,000,000 bps. Received bytes are measured
            // against the down speed and sent bytes against the up speed.
            const int megaBitsPerSecond10 = 10 * 1000 * 1000;
            portLoadIn = CalculateLoad(receivedBytes, interval, speed.Down ?? megaBitsPerSecond10);
            portLoadOut = CalculateLoad(sentBytes, interval, speed.Up ?? megaBitsPerSecond10);
            return this;
        }

        private static byte CalculateLoad(long bytes, TimeSpan interval, long bandwidthBitsPerSecond)
        {
            // Example: 7,500,000 bytes over 60 s is 60,000,000 bits, or 1,000,000 bps, which on a
            // 10,000,000 bps link is 10. The byte cast drops the fraction, and the result is
            // capped at 100.
            var bits = bytes * bitsPerByte;
            var bitsPerSecond = bits / interval.TotalSeconds;
            var percentage = bandwidthBitsPerSecond > 0 && bits > 0 ? bitsPerSecond * 100 / bandwidthBitsPerSecond : 0;
            return percentage > maxLoad ? maxLoad : (byte) percentage;
        }

        SwitchSample ISwitchBuilderState.Create()
        {
            return ((ISwitchBuilderFinal) this).Create();
        }

        SwitchSample ISwitchBuilderFinal.Create()
        {
            if (buildingPort)
            {
                throw new InvalidOperationException($"Building of port '{portIndex}' has not be finished with a call to Create.");
            }

            // Every detail gets slot 1, so Distinct keeps the first values seen for each port
            // number and ToDictionary meets no duplicate key. With no ports added the list is
            // null, and an empty dictionary is used instead.
            var switchPortSampleDetails = portDetails?.Distinct(switchSampleDetailComparer).ToDictionary(detail => detail.PortNumber);
            if (switchPortSampleDetails == null)
            {
                switchPortSampleDetails = new Dictionary<int, SwitchSampleDetail>();
            }

            // Config change, link reset and system reset are left false, and priority is Primary.
            return new SwitchSample(WatchType.Switch)
            {
                TimestampUtc = sampleDate,
                WatchId = watchId,
                PortCount = portCount,
                SampleStatus =
                    new SampleStatus
                    {
                        ConfigChange = false,
                        InterfaceState = interfaceState,
                        LinkReset = false,
                        Priority = SamplePriority.Primary,
                        Quality = quality
                    },
                SwitchPortSampleDetails = switchPortSampleDetails
            };
        }

        private void AddSwitchSampleDetails()
        {
            if (portDetails == null)
            {
                portDetails = new List<SwitchSampleDetail>();
            }

            // Health takes the error percentage, and PortNumber is whichever index was last given
            // to WithPort or WithPortMissing.
            var portSampleDetail =
                new SwitchSampleDetail
                {
                    LoadIn = portLoadIn,
                    LoadOut = portLoadOut,
                    Stability = portStability,
                    Health = portErrorsPercentage,
                    PortNumber = portIndex,
                    SlotNumber = 1, // Not supporting multi-slot switch devices with the legacy driver, removed from port state in interface schema
                    State = portState
                };
            portDetails.Add(portSampleDetail);
        }
    }
}
