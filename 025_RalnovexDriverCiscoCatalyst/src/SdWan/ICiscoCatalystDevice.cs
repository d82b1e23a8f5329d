using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

/// <summary>
/// Driver-side device with a CPU count that can be set.
/// </summary>
public interface ICiscoCatalystDevice : IDevice {
    int CpuCount { get; set; }

    /// <summary>
    /// This method will be called by the framework to set the host. Do not use this method from driver code.
    /// </summary>
    /// <param name="host">The host this device is being attached to.</param>
    void SetHost(HostDetails host);
}
