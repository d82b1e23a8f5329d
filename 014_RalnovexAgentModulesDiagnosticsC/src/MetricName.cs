/*
 * Central list of metric key strings for diagnostics code; plain ones are fixed keys, while those
 * containing {0} are templates needing one argument.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    public static class MetricName
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at build time, so renaming
        /// a key requires recompiling them.
        /// </summary>
        public const string CpuFiveMinuteAverage = "Cpu.FiveMinuteAverage";
        public const string CpuFiveSecondAverage = "Cpu.FiveSecondAverage";
        public const string CpuOneMinuteAverage = "Cpu.OneMinuteAverage";
        public const string HostName = "Host.Name";
        public const string HostVersion = "Host.Version";
        /// <summary>
        /// Template keys: string.Format(IPAddress, "eth0") yields "IP.eth0.Address"; the same
        /// applies to the Process, Service and Volume entries.
        /// </summary>
        public const string IPAddress = "IP.{0}.Address";
        public const string MemoryPhysicalTotalBytes = "Memory.Physical.TotalBytes";
        public const string MemoryPhysicalUsedBytes = "Memory.Physical.UsedBytes";
        public const string ProcessIsRunning = "Process.{0}.IsRunning";
        public const string ProcessVirtualMemorySizeBytes = "Process.{0}.VirtualMemorySizeBytes";
        public const string ProcessWorkingSetBytes = "Process.{0}.WorkingSetBytes";
        public const string ServiceState = "Service.{0}.State";
        public const string VolumeUsedBytes = "Volume.{0}.UsedBytes";
        public const string VolumeTotalBytes = "Volume.{0}.TotalBytes";
        public const string CpuName = "Cpu.Name";
        public const string CpuCores = "Cpu.NumberCores";
        public const string MemoryTotalGB = "Memory.Total.GB";
        public const string MemoryFreeGB = "Memory.Free.GB";
        public const string OsVersion = "Os.Version";
    }
}
