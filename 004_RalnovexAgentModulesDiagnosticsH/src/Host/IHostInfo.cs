/*
 * Abstracts reading host details: addresses, CPU load, host name, volumes, Windows version,
 * physical and per-process memory, and a service's status. Memory lookups report success through a
 * bool, and service status is nullable; instances are disposable.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.ServiceProcess;
    using Ralnovex.Common.Utils.Adapters.IO;

    public interface IHostInfo : IDisposable
    {
        IEnumerable<IPAddress> GetAddresses();

        float GetCpuLoad();

        string GetHostName();

        IEnumerable<IDriveInfo> GetVolumes();

        string GetWindowsVersion();

        bool TryGetPhysicalMemory(out ulong usedPhysicalMemory, out ulong totalPhysicalMemory);

        bool TryGetProcessMemory(string name, out long virtualMemorySize, out long workingSet);

        ServiceControllerStatus? GetServiceState(string name);
    }
}
