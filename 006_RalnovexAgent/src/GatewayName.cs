/*
 * Represents a gateway name, which follows its own looser pattern instead of the
 * MessageEndpointName one: one to eighty characters with no whitespace, backslash, semicolon,
 * comma, plus or double quote, and no leading hyphen. Every constructor passes validateArguments
 * false to the base, so the base's letter-first rule is skipped and only the regex here applies.
 * Equality and hashing come from the base and ignore case.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.ComponentModel;
using Ralnovex.Agent.Serialisation;
using Newtonsoft.Json;


namespace Ralnovex.Agent
{
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(GatewayNameTypeConverter))]
    [JsonConverter(typeof(GatewayNameJsonConverter))]
    public sealed class GatewayName : MessageEndpointName, IEquatable<GatewayName>
    {
        /// <summary>
        /// The first character class also excludes '-', so "-gw" fails while "gw-1" and "gw_east.2"
        /// pass. The second class allows 0 to 79 more characters, for at most 80.
        /// </summary>
        internal const string GatewayNameRegex = @"[^\s\\;,\+""-][^\s\\;,\+""]{0,79}";
        /// <summary>
        /// \z anchors at the true end of the input, so a trailing newline is rejected.
        /// </summary>
        private static readonly Regex nameRegex = new Regex(@"^" + GatewayNameRegex + @"\z", RegexOptions.Compiled);
        private static readonly GatewayName any = new GatewayName("any");

        public static GatewayName Any
        {
            get { return any; }
        }

        public static bool TryParse(string name, out GatewayName result)
        {
            result = null;
            if (name == null)
                return false;
            if (!nameRegex.IsMatch(name))
                return false;

            result = new GatewayName(name, false);
            return true;
        }

        public GatewayName(GatewayName source)
            : base(source != null ? source.Name : null, false)
        {
            if (source == null)
                throw new ArgumentNullException("source");
        }

        /// <summary>
        /// Base validation is off because names such as "gw_east.2" would fail the base pattern;
        /// this body runs the null and regex checks itself.
        /// </summary>
        public GatewayName(string name)
            : base(name, false)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (!nameRegex.IsMatch(name))
                throw new ArgumentException("The name is invalid: '" + name + "'.", "name");
        }

        private GatewayName(string name, bool validateArguments)
            : base(name, validateArguments) { }


        public bool Equals(GatewayName other)
        {
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            GatewayName other = obj as GatewayName;
            if (other != null)
                return Equals(other);

            return Equals(obj as string);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public static bool operator ==(GatewayName objA, GatewayName objB)
        {
            if (ReferenceEquals(objA, objB))
                return true;
            if (ReferenceEquals(objA, null))
                return false;

            return objA.Equals(objB);
        }

        public static bool operator !=(GatewayName objA, GatewayName objB)
        {
            return !(objA == objB);
        }


        public override MessageEndpointName ShallowClone()
        {
            return new GatewayName(this);
        }
    }
}
