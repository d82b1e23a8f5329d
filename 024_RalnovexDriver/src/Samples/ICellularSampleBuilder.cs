using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// The builder is split into steps: watch id, then date, then state, so a sample can't be
    /// created without both.
    /// </summary>
    public interface ICellularBuilderWatchId
    {
        ICellularBuilderDate ForWatch(int id);
    }

    public interface ICellularBuilderDate
    {
        /// <summary>
        /// Builder step that sets the sample date.
        /// </summary>
        ICellularBuilderState On(DateTime date);
    }

    public interface ICellularBuilderFinal
    {
        CellularSample Create();
    }

    public interface ICellularBuilderState
    {
        /// <summary>
        /// Generates a powered on boolean off value.
        /// </summary>
        /// <returns></returns>
        ICellularBuilderFinal WhenDeviceGone();

        /// <summary>
        /// Generates a SignalStrength of 0 value.
        /// </summary>
        /// <returns></returns>
        ICellularBuilderFinal WhenNoSignal();

        /// <summary>
        /// Generates a IsPollingFailed true value.
        /// </summary>
        /// <returns></returns>
        ICellularBuilderFinal WhenPollingFails();

        /// <summary>
        /// Generates a IsConnectionUp off value.
        /// </summary>
        /// <returns></returns>
        ICellularBuilderFinal WhenUplinkGone();

        /// <summary>
        /// Sets the RSRP value for the builder.
        /// </summary>
        ICellularBuilderState WithRsrp(int? value);

        /// <summary>
        /// Sets the RSRQ value for the builder.
        /// </summary>
        ICellularBuilderState WithRsrq(int? value);

        /// <summary>
        /// Sets the RSSI value for the builder.
        /// </summary>
        ICellularBuilderState WithRssi(int? value);

        /// <summary>
        /// Sets the SNR value for the builder.
        /// </summary>
        ICellularBuilderState WithSnr(int? value);

        /// <summary>
        /// Tower id takes a plain int, unlike the signal values, which are nullable.
        /// </summary>
        ICellularBuilderState WithTowerId(int id);

        ICellularBuilderState WithNetwork(string name);

        ICellularBuilderState WithNetworkType(NetworkType type);

        /// <summary>
        /// Creates the sample from the values set so far, without picking one of the When outcomes.
        /// </summary>
        CellularSample Create();
    }
}
