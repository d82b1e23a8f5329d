// Stand-in for WMI (System.Management), which Linux lacks: answers the two WMI classes that the
// Diagnostics module queries, Win32_OperatingSystem and Win32_Processor, from /etc/os-release and
// /proc. Every property of the class is returned whatever the SELECT names; other classes give no
// objects.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class after FROM is used, so a WHERE clause does not filter the result as
            // it would in WMI.
            className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            if (string.Equals(className, "Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                var meminfo = ReadPairs("/proc/meminfo", ':');
                var release = ReadPairs("/etc/os-release", '=');
                objects.Add(new ManagementBaseObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    // WMI gives memory sizes in kilobytes, as /proc/meminfo does.
                    ["Caption"] = release.TryGetValue("PRETTY_NAME", out var name) ? name.Trim('"') : "Linux",
                    ["Version"] = File.ReadAllText("/proc/sys/kernel/osrelease").Trim(),
                    ["TotalVisibleMemorySize"] = Kilobytes(meminfo, "MemTotal"),
                    ["FreePhysicalMemory"] = Kilobytes(meminfo, "MemFree"),
                }));
            }
            else if (string.Equals(className, "Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                var cpuinfo = ReadPairs("/proc/cpuinfo", ':');
                // WMI gives one Win32_Processor object per processor, but this stub always gives
                // one, named from the first "model name" line.
                objects.Add(new ManagementBaseObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Name"] = cpuinfo.TryGetValue("model name", out var model) ? model : null,
                }));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        private static ulong Kilobytes(Dictionary<string, string> meminfo, string key)
        {
            return meminfo.TryGetValue(key, out var value) ? ulong.Parse(value.Split(' ')[0]) : 0;
        }

        /// <summary>
        /// "key: value" or "key=value" lines; the first of a repeated key is kept.
        /// </summary>
        private static Dictionary<string, string> ReadPairs(string path, char separator)
        {
            var pairs = new Dictionary<string, string>();
            if (!File.Exists(path)) return pairs;
            foreach (var line in File.ReadLines(path))
            {
                var at = line.IndexOf(separator);
                if (at <= 0) continue;
                var key = line.Substring(0, at).Trim();
                if (!pairs.ContainsKey(key)) pairs[key] = line.Substring(at + 1).Trim();
            }
            return pairs;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// A property the object lacks throws KeyNotFoundException here, where WMI throws
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] => properties[propertyName];
    }
}
