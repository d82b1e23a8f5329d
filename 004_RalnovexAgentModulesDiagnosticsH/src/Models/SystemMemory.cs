/*
 * Operating system name, version and memory in gigabytes, as WmiManagement.SystemMemory fills
 * them, rounded to two places.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Models
{
    public sealed class SystemMemory
    {
        public string OsCaption { get; set; }

        public string OsVersion { get; set; }

        public double TotalMemorySizeGB { get; set; }

        public double FreePhysicalMemoryGB { get; set; }
    }
}
