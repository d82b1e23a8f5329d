/*
 * Queries WMI once per call and reads only the first record returned: the first operating system
 * record for SystemMemory, the first processor for ProcessorName.
 */
using System;
using System.Linq;
using System.Management;

namespace Ralnovex.Agent.Modules.Diagnostics.Models
{
    /// <summary>
    /// Operating system, memory and processor details read through WMI.
    /// </summary>
    public static class WmiManagement
    {
        /// <summary>
        /// Kilobytes over 1024 * 1024 give gigabytes rounded to two places, e.g. 16777216 KB gives
        /// 16.00 and 8000000 KB gives 7.63.
        /// </summary>
        public static SystemMemory SystemMemory()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version, TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem"))
            using (var results = searcher.Get())
            {
                var os = results.Cast<ManagementBaseObject>().FirstOrDefault();
                // With no record every field keeps its default: null strings and zero sizes.
                if (os == null) return new SystemMemory();

                // WMI gives both sizes in kilobytes.
                return new SystemMemory
                {
                    OsCaption = Convert.ToString(os["Caption"]),
                    OsVersion = Convert.ToString(os["Version"]),
                    TotalMemorySizeGB = Math.Round(Convert.ToDouble(os["TotalVisibleMemorySize"]) / (1024 * 1024), 2),
                    FreePhysicalMemoryGB = Math.Round(Convert.ToDouble(os["FreePhysicalMemory"]) / (1024 * 1024), 2),
                };
            }
        }

        public static string ProcessorName()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
            using (var results = searcher.Get())
            {
                // The name is trimmed of surrounding spaces; with no processor record the result
                // is null.
                return results.Cast<ManagementBaseObject>().Select(processor => Convert.ToString(processor["Name"])?.Trim()).FirstOrDefault();
            }
        }
    }
}
