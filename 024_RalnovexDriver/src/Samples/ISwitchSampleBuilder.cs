/*
 * Fluent stages for building a switch sample: ForWatch takes the watch id and the port count, On
 * takes the date, and the state stage adds ports until Create. WhenPollingFails moves to a final
 * stage whose only member is Create.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public interface ISwitchBuilderWatchId
    {
        ISwitchBuilderDate ForWatch(int id, int portCount);
    }

    public interface ISwitchBuilderDate
    {
        ISwitchBuilderState On(DateTime date);
    }

    public interface ISwitchBuilderState
    {
        ISwitchBuilderFinal WhenPollingFails();

        ISwitchBuilderState WithPortMissing(int index);
        ISwitchSampleDetailBuilder WithPort(int index);

        SwitchSample Create();
    }

    public interface ISwitchSampleDetailBuilder
    {
        /// <summary>
        /// Returns to the state stage so that further ports can be added or the sample completed.
        /// </summary>
        ISwitchBuilderState Create();

        ISwitchSampleDetailBuilder WithErrors(long totalErrors, long totalPackets);
        ISwitchSampleDetailBuilder WithStability(byte stability);
        ISwitchSampleDetailBuilder WithTraffic(long receivedBytes, long sentBytes, Network.Speed speed, TimeSpan interval);
        ISwitchSampleDetailBuilder WithState(PortState state);
    }

    public interface ISwitchBuilderFinal
    {
        SwitchSample Create();
    }
}
