using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// A Windows Installer property given on an installation's command line (NAME="value").
    /// </summary>
    public sealed class InstallerProperty
    {
        /// <summary>
        /// The property of the folder that a package installs into.
        /// </summary>
        public const string InstallFolder = "INSTALLFOLDER";

        public InstallerProperty(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            Name = name;
            Value = value ?? string.Empty;
        }

        /// <summary>
        /// The properties that install a package for every user of the machine.
        /// </summary>
        public static IEnumerable<InstallerProperty> InstallPerMachine
        {
            get { return new[] { new InstallerProperty("ALLUSERS", "1") }; }
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public static InstallerProperty CreateInstallFolderProperty(string path)
        {
            return new InstallerProperty(InstallFolder, path);
        }

        /// <summary>
        /// The properties as one command line, separated by spaces.
        /// </summary>
        public static string ToString(IEnumerable<InstallerProperty> properties)
        {
            if (properties == null) throw new ArgumentNullException("properties");

            return string.Join(" ", properties.Select(property => property.ToString()));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}=\"{1}\"", Name, Value.Replace("\"", "\"\""));
        }
    }
}
