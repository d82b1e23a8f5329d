/*
 * Represents an agent's name as a value object: exactly six characters that must also match the
 * MessageEndpointName pattern (a letter, then letters, digits or hyphens). Parse and TryParse
 * check the text first and then build through the private constructor with validation off, while
 * the public constructors validate as they run. Equality, hashing and ordering come from
 * MessageEndpointName. Type and JSON converters and the implicit string conversions let it be used
 * where a plain string is expected.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

using Ralnovex.Agent.Serialisation;
using Newtonsoft.Json;


namespace Ralnovex.Agent
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(AgentNameTypeConverter))]
    [JsonConverter(typeof(AgentNameJsonConverter))]
    public sealed class AgentName : MessageEndpointName, IEquatable<AgentName>, IComparable<AgentName>
    {
        /// <summary>
        /// Every name built with validation has exactly this many characters, so "node01" passes
        /// and "node1" fails.
        /// </summary>
        private const int AgentNameLength = 6;
        /// <summary>
        /// Built with validation off, so Local, and any copy of it, keeps the five-letter name
        /// "local", which Parse and TryParse reject because of its length.
        /// </summary>
        private static readonly AgentName local = new AgentName("local", validateArguments: false);

        public static AgentName Local
        {
            get { return local; }
        }

        public static int Length
        {
            get { return AgentNameLength; }
        }


        /// <summary>
        /// Null gives ArgumentNullException, and any text TryParse rejects gives FormatException;
        /// for example "1node0" fails because the first character must be a letter.
        /// </summary>
        public static AgentName Parse(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            AgentName result;
            if (!TryParse(name, out result))
                throw new FormatException("Invalid agent name : " + name);

            return result;
        }


        /// <summary>
        /// Returns false instead of throwing. The pattern check through IsValidName runs before the
        /// length check, and the unvalidated constructor is used only when both pass.
        /// </summary>
        public static bool TryParse(string name, out AgentName result)
        {
            result = null;
            if (name == null)
                return false;
            if (!IsValidName(name))
                return false;
            if (!IsValidNameLength(name))
                return false;

            result = new AgentName(name, validateArguments: false);
            return true;
        }


        /// <summary>
        /// The base call runs before the body, so the null test has to sit inside the argument. The
        /// body then reports a null source as ArgumentNullException, and the name is copied as is,
        /// without validation.
        /// </summary>
        public AgentName(AgentName source) : base(source != null ? source.Name : null, validateArguments: false)
        {
            if (source == null)
                throw new ArgumentNullException("source");
        }

        /// <summary>
        /// The base constructor rejects null and names that fail the pattern; this body then
        /// rejects any length other than six with ArgumentException.
        /// </summary>
        public AgentName(string name) : base(name)
        {
            ValidateAgentNameLength(name);
        }

        private AgentName(string name, bool validateArguments) : base(name, validateArguments)
        {
            if (validateArguments)
                ValidateAgentNameLength(name);
        }

        private static void ValidateAgentNameLength(string name)
        {
            if (!IsValidNameLength(name))
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The agent name must be {0} characters", AgentNameLength), "name");
        }

        private static bool IsValidNameLength(string name)
        {
            return name.Length == AgentNameLength;
        }


        /// <summary>
        /// Compares Name by ordinal rules, ignoring case, and gives false for null. CompareTo is
        /// ordinal and case-sensitive, so "Node01" and "node01" are equal but do not compare as
        /// zero.
        /// </summary>
        public bool Equals(AgentName other)
        {
            return base.Equals((MessageEndpointName)other);
        }

        public int CompareTo(AgentName other)
        {
            return base.CompareTo((MessageEndpointName)other);
        }


        /// <summary>
        /// A string argument is compared with Name ignoring case, so Equals("NODE01") is true for
        /// node01; objects of any other type give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            AgentName other = obj as AgentName;
            if (other != null)
                return Equals(other);

            return base.Equals(obj as string);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override MessageEndpointName ShallowClone()
        {
            return new AgentName(this);
        }


        /// <summary>
        /// Two nulls are equal and a null left side is unequal to anything else; otherwise Equals
        /// deals with a null right side.
        /// </summary>
        public static bool operator ==(AgentName objA, AgentName objB)
        {
            if (ReferenceEquals(objA, objB))
                return true;
            if (ReferenceEquals(objA, null))
                return false;

            return objA.Equals(objB);
        }

        public static bool operator !=(AgentName objA, AgentName objB)
        {
            return !(objA == objB);
        }


        /// <summary>
        /// Throws exactly as Parse does on null or invalid text, so assigning a string can fail at
        /// run time.
        /// </summary>
        public static implicit operator AgentName(string agentName)
        {
            return Parse(agentName);
        }

        /// <summary>
        /// Needs a non-null instance: a null AgentName is dereferenced here and throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator string(AgentName agentName)
        {
            return agentName.Name;
        }
    }
}
