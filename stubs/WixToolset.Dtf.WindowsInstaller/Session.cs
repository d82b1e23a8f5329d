// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry): a package opened for
// reading its properties (the Property table) and its features (the Feature table).
using System;
using System.Collections.Generic;
using System.Linq;

namespace WixToolset.Dtf.WindowsInstaller
{
    public class Session : IDisposable
    {
        private readonly string path;
        private readonly Dictionary<string, string> properties;

        internal Session(string path)
        {
            this.path = path;
            properties = Package.Table(path, "Property").ToDictionary(row => row["Property"], row => row["Value"]);
        }

        public IList<FeatureInfo> Features => Package.Table(path, "Feature").Select(row => new FeatureInfo(row["Feature"], row["Description"])).ToList();

        /// <summary>
        /// The package's property, or an empty string.
        /// </summary>
        public string GetProductProperty(string property)
        {
            return properties.TryGetValue(property, out var value) ? value : string.Empty;
        }

        public void Dispose()
        {
        }
    }

    public class FeatureInfo
    {
        internal FeatureInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }
    }
}
