/*
 * Holds a module's name, install path and installer path, with value equality over all three
 * fields; it is marked Serializable.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Globalization;

    [Serializable]
    public sealed class ModuleInformation
    {
        /// <summary>
        /// Only code in the same assembly can create one. A null module, or a null or empty path or
        /// installer path, throws.
        /// </summary>
        internal ModuleInformation(ModuleName module, string path, string installerPath)
        {
            if (module == null) throw new ArgumentNullException("module");
            if (path == null) throw new ArgumentNullException("path");
            if (path.Length == 0) throw new ArgumentException("'path' cannot be an empty string.", "path");
            if (installerPath == null) throw new ArgumentNullException("installerPath");
            if (installerPath.Length == 0) throw new ArgumentException("'installerPath' cannot be an empty string.", "path");

            Name = module;
            Path = path;
            InstallerPath = installerPath;
        }


        public string InstallerPath { get; private set; }        
        public ModuleName Name { get; internal set; }        
        public string Path { get; internal set; }        

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            ModuleInformation other = obj as ModuleInformation;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Name is compared with its own Equals, and the two paths are compared ordinally and
        /// case-sensitively.
        /// </summary>
        private bool Equals(ModuleInformation other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(Name, other.Name) && string.Equals(Path, other.Path) && string.Equals(InstallerPath, other.InstallerPath);
        }

        /// <summary>
        /// Combines the three field hashes with the multiplier 397, over the same fields Equals
        /// compares, so equal instances hash equally. Name and Path have internal setters, and
        /// changing either one changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InstallerPath != null ? InstallerPath.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The installer path is left out of the text, so two unequal instances can print the same.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} '{1}'", Name, Path);
        }
    }
}
