/*
 * Represents a module as a name plus a Version, written as "name version", for example "Logger
 * 1.2.3". Parsing splits on a single space, checks the name with the base pattern and checks the
 * version with Version.TryParse. ToString writes the same form, so a value round-trips through
 * Parse. Two modules are equal when their names match ignoring case and their Versions are exactly
 * equal.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using Ralnovex.Agent.Serialisation;
using Newtonsoft.Json;


namespace Ralnovex.Agent
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ModuleNameTypeConverter))]
    [JsonConverter(typeof(ModuleNameJsonConverter))]
    public class ModuleName : MessageEndpointName, IEquatable<ModuleName>
    {
        private const string DefaultNameValueSeparator = " ";
        private static readonly char[] nameValueSeparatorChars = DefaultNameValueSeparator.ToCharArray();


        public static ModuleName Parse(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            ModuleName result;
            if (!TryParse(value, out result))
                throw new FormatException("Value is an invalid module name.");

            return result;
        }


        public static bool TryParse(string value, out ModuleName result)
        {
            result = null;
            if (value == null)
                return false;

            // Split produces at most three parts and only exactly two are accepted. "Logger 1.2"
            // parses, but a double space ("Logger  1.2") or an extra token ("Logger 1.2 x") gives
            // three parts and returns false.
            string[] parts = value.Split(nameValueSeparatorChars, 3);
            return parts.Length == 2 && TryParse(parts[0], parts[1], out result);
        }

        /// <summary>
        /// IsValidName rejects a null name, and Version.TryParse rejects null or single-component
        /// text such as "1"; in both cases result is left null.
        /// </summary>
        public static bool TryParse(string name, string version, out ModuleName result)
        {
            if (!IsValidName(name))
            {
                result = null;
                return false;
            }
            Version v;
            if (!Version.TryParse(version, out v))
            {
                result = null;
                return false;
            }

            result = new ModuleName(name, v, validateArguments: false);
            return true;
        }


        /// <summary>
        /// Shares the source's Version reference; Version is immutable, so the copy still cannot
        /// change through the original.
        /// </summary>
        public ModuleName(ModuleName source)
            : base(source != null ? source.Name : null, validateArguments: false)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Version = source.Version;
        }

        public ModuleName(string name, Version version)
            : base(name)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            Version = version;
        }

        private ModuleName(string name, Version version, bool validateArguments)
            : base(name, validateArguments)
        {
            if (validateArguments)
            {
                if (version == null)
                    throw new ArgumentNullException("version");
            }

            Version = version;
        }

        [DataMember]
        public Version Version { get; private set; }


        /// <summary>
        /// Compares the whole "name version" text, so "logger 1.2.3" matches Logger 1.2.3. "Logger"
        /// on its own does not match, and neither does "Logger 1.2.0" against version 1.2.
        /// </summary>
        public override bool Equals(string value)
        {
            return value != null && StringComparer.OrdinalIgnoreCase.Equals(ToString(), value);
        }

        /// <summary>
        /// Version equality counts components: new Version(1, 2) differs from new Version(1, 2, 0)
        /// because the unset build number is -1.
        /// </summary>
        public bool Equals(ModuleName other)
        {
            return other != null && base.Equals(other) && Version.Equals(other.Version);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            ModuleName otherAsModuleName = obj as ModuleName;
            if (otherAsModuleName != null)
                return Equals(otherAsModuleName);

            return Equals(obj as string);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing in
            // checked builds. The name part is case-insensitive, to match Equals.
            unchecked
            {
                // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
                return (base.GetHashCode() * 397) ^ (Version != null ? Version.GetHashCode() : 0);
            }
        }


        public override string ToString()
        {
            return Name + DefaultNameValueSeparator + Version.ToString();
        }


        public override MessageEndpointName ShallowClone()
        {
            return new ModuleName(this);
        }


        public static bool operator ==(ModuleName objA, ModuleName objB)
        {
            if (ReferenceEquals(objA, objB))
                return true;
            if (ReferenceEquals(objA, null))
                return false;
            return objA.Equals(objB);
        }

        public static bool operator !=(ModuleName objA, ModuleName objB)
        {
            return !(objA == objB);
        }
    }
}
