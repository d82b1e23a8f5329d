namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Same step order as the other builders: watch id, then date, then state.
    /// </summary>
    public interface IDeviceStatusBuilderWatchId
    {
        IDeviceStatusBuilderDate ForWatch(int id);
    }

    public interface IDeviceStatusBuilderDate
    {
        IDeviceStatusBuilderState On(System.DateTime date);
    }

    public interface IDeviceStatusBuilderState
    {
        /// <summary>
        /// Generates a DeviceStatus value of "DOWN" for the operator.
        /// </summary>
        /// <returns></returns>
        IDeviceStatusBuilderFinal WhenOperationallyDown();

        /// <summary>
        /// Generates a DeviceStatus value of "UNREACHEABLE" for the operator.
        /// </summary>
        /// <returns></returns>
        IDeviceStatusBuilderFinal WhenUnreachable();

        /// <summary>
        /// Generates a DeviceStatus value of "UP" for the operator.
        /// </summary>
        /// <returns></returns>
        IDeviceStatusBuilderFinal WhenDeviceIsUp();

        /// <summary>
        /// Specify health issue.
        /// </summary>
        /// <param name="issue">Health issue.</param>
        /// <returns></returns>
        IDeviceStatusBuilderState WithHealthIssue(HealthIssue issue);

        /// <summary>
        /// Completes the sample.
        /// </summary>
        /// <returns></returns>
        DeviceStatusSample Create();
    }

    /// <summary>
    /// Returned by the When methods, so only Create is left after a status has been chosen.
    /// </summary>
    public interface IDeviceStatusBuilderFinal
    {
        /// <summary>
        /// Completes the sample.
        /// </summary>
        /// <returns></returns>
        DeviceStatusSample Create();
    }
}
