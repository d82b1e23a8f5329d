/*
 * Base for endpoint names. It holds a single Name string, serialised as "name", checks it against
 * a letter-first pattern unless a derived constructor turns validation off, and defines the shared
 * equality rules. Equality and hashing ignore case, while ordering is ordinal and case-sensitive.
 * Each derived type supplies ShallowClone.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;


namespace Ralnovex.Agent
{
    [Serializable]
    [DataContract]
    public abstract class MessageEndpointName : IEquatable<string>, IComparable<string>
    {
        public const int MinNameLength = 1;
        public const int MaxNameLength = 80;

        /// <summary>
        /// One letter, then up to 79 letters, digits or hyphens, which agrees with MinNameLength
        /// and MaxNameLength.
        /// </summary>
        internal const string RegexName = @"[a-zA-Z][a-zA-Z0-9-]{0,79}";
        /// <summary>
        /// Four dot-separated digit groups, such as 1.2.3.4.
        /// </summary>
        internal const string RegexVersion = @"\d+\.\d+\.\d+\.\d+";
        /// <summary>
        /// Uses \z rather than $ so that a trailing newline cannot slip through.
        /// </summary>
        private static readonly Regex nameRegex = new Regex(@"^" + RegexName + @"\z", RegexOptions.Compiled);


        protected MessageEndpointName(string name, bool validateArguments = true)
        {
            if (validateArguments)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                if (!IsValidName(name))
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The name is invalid: '{0}'.", name), "name");
            }

            Name = name;
        }


        [JsonProperty("name")]
        [DataMember]
        public string Name { get; private set; }


        public virtual bool Equals(string value)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(Name, value);
        }

        protected bool Equals(MessageEndpointName other)
        {
            return other != null && StringComparer.OrdinalIgnoreCase.Equals(Name, other.Name);
        }

        /// <summary>
        /// A null other sorts first, so this returns 1. Otherwise the order is ordinal, so "Zeta"
        /// sorts before "alpha" because uppercase code points are lower.
        /// </summary>
        protected int CompareTo(MessageEndpointName other)
        {
            if (other == null)
                return 1;

            return StringComparer.Ordinal.Compare(Name, other.Name);
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            MessageEndpointName other = obj as MessageEndpointName;
            if (other != null)
                return Equals(other);

            string otherAsString = obj as string;
            return otherAsString != null && Equals(otherAsString);
        }

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so "Abc" and "ABC" get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0;
        }


        public override string ToString()
        {
            return Name;
        }


        public abstract MessageEndpointName ShallowClone();


        public static bool IsValidName(string name)
        {
            return name != null && nameRegex.IsMatch(name);
        }


        public int CompareTo(string other)
        {
            return StringComparer.Ordinal.Compare(Name, other);
        }
    }
}
