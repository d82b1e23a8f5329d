using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Messaging
{
    /// <summary>
    ///     Represents an address for an agent and its module.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Addresses are an encapsulation around a <see cref="Uri" /> representing
    ///         an address.
    ///     </para>
    ///     <para>
    ///         An agent address is similar to the format of a <see cref="Uri" />. e.g. "gateway://somehost/msgtest/1.0/[action]";
    ///     </para>
    ///     <para>
    ///         <list type="bullet">
    ///             <item>scheme = "agent" or "gateway"</item>
    ///             <item>hostname = the name of the agent running the module</item>
    ///             <item>path = "[moduleName]/[version]/[action]"</item>
    ///         </list>
    ///     </para>
    /// </remarks>
    [Serializable]
    [DataContract]
    [System.ComponentModel.TypeConverter(typeof(AgentUriTypeConverter))]
    public sealed class AgentUri : IEquatable<AgentUri>
    {
        /// <summary>
        ///     Public const for the 'agent' scheme.
        /// </summary>
        public const string AgentUriScheme = "agent";

        /// <summary>
        ///     Public const for the 'gateway' scheme.
        /// </summary>
        public const string GatewayUriScheme = "gateway";

        private const char PathDelimiter = '/';
        private static readonly char[] pathDelimiterChars = { PathDelimiter };

        /// <summary>
        /// Only the Uri is serialised; the parsed parts are rebuilt from it in OnDeserialized.
        /// </summary>
        [DataMember]
        private Uri uri;

        [IgnoreDataMember]
        private MessageEndpointName hostName;

        [IgnoreDataMember]
        private ModuleName moduleName;

        [IgnoreDataMember]
        private string action;

        /// <summary>
        ///     Gets the underlying <see cref="Uri" />.
        /// </summary>
        [IgnoreDataMember]
        public Uri Uri => uri;

        /// <summary>
        ///     Gets the host name of an agent address.
        /// </summary>
        [IgnoreDataMember]
        public MessageEndpointName HostName => hostName;

        /// <summary>
        ///     Gets the <see cref="ModuleName" /> of an agent address.
        /// </summary>
        [IgnoreDataMember]
        public ModuleName ModuleName => moduleName;

        /// <summary>
        ///     Gets the action of an agent address.
        /// </summary>
        [IgnoreDataMember]
        public string Action => action;

        /// <summary>
        ///     Gets a value indicating whether this <see cref="AgentUri" /> is a valid message module endpoint.
        /// </summary>
        [IgnoreDataMember]
        public bool IsAgentScheme =>
                string.Compare(uri.Scheme, AgentUriScheme, StringComparison.OrdinalIgnoreCase) == 0;

        /// <summary>
        ///     Gets a value indicating whether this <see cref="AgentUri" /> is a valid gateway destination.
        /// </summary>
        public bool IsGatewayScheme =>
                string.Compare(uri.Scheme, GatewayUriScheme, StringComparison.OrdinalIgnoreCase) == 0;

        #region Static members and methods

        /// <summary>
        ///     Parses the specified <see cref="Uri" /> into an <see cref="AgentUri" /> instance.
        /// </summary>
        /// <param name="uri">
        ///     The <see cref="Uri" />.
        /// </param>
        /// <returns>
        ///     The new <see cref="AgentUri" />.
        /// </returns>
        /// <exception cref="FormatException">
        ///     The <see cref="Uri" /> is malformed.
        /// </exception>
        public static AgentUri Parse(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (!TryParse(uri, out var agentUri))
            {
                throw new FormatException("Could not parse URI: " + uri);
            }

            return agentUri;
        }

        /// <summary>
        ///     Parses a new <see cref="AgentUri" />.
        /// </summary>
        /// <param name="uri">
        ///     The URI.
        /// </param>
        /// <returns>
        ///     The new <see cref="AgentUri" />.
        /// </returns>
        /// <exception cref="FormatException">
        ///     The URI is malformed.
        /// </exception>
        public static AgentUri Parse(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (!TryParse(uri, out var agentUri))
            {
                throw new FormatException("Could not parse URI: " + uri);
            }

            return agentUri;
        }

        /// <summary>
        ///     Attempts to parse an <see cref="AgentUri" /> from the specified URI.
        /// </summary>
        /// <param name="uri">
        ///     The URI.
        /// </param>
        /// <param name="result">
        ///     The <see cref="AgentUri" />.
        /// </param>
        /// <returns>
        ///     <see langword="true" /> if the URI was parsed; otherwise, <see langword="false" />.
        /// </returns>
        public static bool TryParse(string uri, out AgentUri result)
        {
            // Only absolute URIs are accepted; relative text, null included, returns false.
            if (Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            {
                return TryParse(parsed, out result);
            }

            result = null;
            return false;
        }

        /// <summary>
        ///     Attempts to parse an <see cref="AgentUri" /> from the specified URI.
        /// </summary>
        /// <param name="uri">
        ///     The URI.
        /// </param>
        /// <param name="result">
        ///     The <see cref="AgentUri" />.
        /// </param>
        /// <returns>
        ///     <see langword="true" /> if the URI was parsed; otherwise, <see langword="false" />.
        /// </returns>
        public static bool TryParse(Uri uri, out AgentUri result)
        {
            // The private constructor skips the null check, so a null uri fails in TryInitialise
            // and returns false rather than throwing.
            var agentUri = new AgentUri { uri = uri };

            if (agentUri.TryInitialise())
            {
                result = agentUri;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        ///     Creates a new agent address.
        /// </summary>
        /// <param name="agentName">
        ///     The agent name.
        /// </param>
        /// <param name="moduleName">
        ///     The <see cref="ModuleName" />.
        /// </param>
        /// <returns>
        ///     A new <see cref="AgentUri" />.
        /// </returns>
        public static AgentUri CreateAgentUri(AgentName agentName, ModuleName moduleName)
        {
            return CreateAgentUri(agentName, moduleName, null);
        }

        /// <summary>
        ///     Creates a new agent address.
        /// </summary>
        /// <param name="agentName">
        ///     The agent name.
        /// </param>
        /// <param name="moduleName">
        ///     The <see cref="ModuleName" />..
        /// </param>
        /// <param name="action">
        ///     The action.
        /// </param>
        /// <returns>
        ///     A new <see cref="AgentUri" />.
        /// </returns>
        public static AgentUri CreateAgentUri(AgentName agentName, ModuleName moduleName, string action)
        {
            return CreateUri(AgentUriScheme, agentName, moduleName, action);
        }

        /// <summary>
        ///     Creates a new gateway destination.
        /// </summary>
        /// <param name="gatewayName">
        ///     The gateway.
        /// </param>
        /// <param name="moduleName">
        ///     The  <see cref="ModuleName" />..
        /// </param>
        /// <returns>
        ///     A new <see cref="AgentUri" />.
        /// </returns>
        public static AgentUri CreateGatewayUri(GatewayName gatewayName, ModuleName moduleName)
        {
            return CreateGatewayUri(gatewayName, moduleName, null);
        }

        /// <summary>
        ///     Creates a new gateway destination.
        /// </summary>
        /// <param name="gatewayName">
        ///     The gateway.
        /// </param>
        /// <param name="moduleName">
        ///     The  <see cref="ModuleName" />.
        /// </param>
        /// <param name="action">
        ///     The action.
        /// </param>
        /// <returns>
        ///     A new <see cref="AgentUri" />.
        /// </returns>
        public static AgentUri CreateGatewayUri(GatewayName gatewayName, ModuleName moduleName, string action)
        {
            return CreateUri(GatewayUriScheme, gatewayName, moduleName, action);
        }

        private static AgentUri CreateUri(
                string scheme,
                MessageEndpointName agentOrGatewayName,
                ModuleName moduleName,
                string action)
        {
            if (agentOrGatewayName == null)
            {
                throw new ArgumentNullException(nameof(agentOrGatewayName));
            }

            if (moduleName == null)
            {
                throw new ArgumentNullException(nameof(moduleName));
            }

            // An empty action is treated as no action, so no trailing slash is added and Action
            // stays null.
            if (action != null && action.Length == 0)
            {
                action = null;
            }

            string path;
            if (action == null)
            {
                path = moduleName.Name + PathDelimiter + moduleName.Version;
            }
            else
            {
                path = moduleName.Name + PathDelimiter + moduleName.Version + PathDelimiter + action;
            }

            var agentUri = new AgentUri
            {
                uri = new UriBuilder(scheme, agentOrGatewayName.ToString(), -1, path).Uri,
                hostName = agentOrGatewayName,
                moduleName = moduleName,
                action = action
            };

            return agentUri;
        }

        #endregion

        /// <summary>
        ///     Creates a copy of an <see cref="AgentUri" />.
        /// </summary>
        /// <param name="source">
        ///     The source to copy.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     The <paramref name="source" /> was <see langword="null" />.
        /// </exception>
        public AgentUri(AgentUri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Fields are copied by reference; the copy shares the same Uri and name objects as the
            // source.
            uri = source.uri;
            action = source.action;
            hostName = source.hostName;
            moduleName = source.moduleName;
        }

        /// <summary>
        ///     Gets an <see cref="AgentUri" />.
        /// </summary>
        /// <param name="uri">
        ///     The <see cref="Uri" /> of the form <c>protocol://host/messageModuleName/version/action</c>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="uri" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="FormatException">
        ///     <paramref name="uri" /> is malformed.
        /// </exception>
        public AgentUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            this.uri = uri;

            if (!TryInitialise())
            {
                throw new FormatException("Malformed agent URI: " + uri);
            }
        }

        private AgentUri()
        {
        }

        /// <summary>
        /// Deserialisation only restores uri, so this rebuilds the host, module and action and
        /// rejects invalid data.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (!TryInitialise())
            {
                throw new SerializationException("Could not deserialise URI.");
            }
        }

        private bool TryInitialise()
        {
            // Query strings are rejected because the address is carried entirely in the scheme,
            // host and path.
            if (uri == null || !uri.IsAbsoluteUri || !string.IsNullOrEmpty(uri.Query))
            {
                return false;
            }

            // Parse the host name

            if (string.Compare(uri.Scheme, AgentUriScheme, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (AgentName.TryParse(uri.Host, out var agentName))
                {
                    hostName = agentName;
                }
            }
            else
            {
                if (string.Compare(uri.Scheme, GatewayUriScheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (GatewayName.TryParse(uri.Host, out var gatewayName))
                    {
                        hostName = gatewayName;
                    }
                }
            }

            if (hostName == null)
            {
                return false;
            }

            // Parse the address

            var path = uri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Splitting into at most 4 parts lets a path with too many segments show up as a
            // fourth part and be rejected.
            var parts = path.Split(pathDelimiterChars, 4);
            // Two parts are name and version, three add an action; "msgtest/1.0/run/x" gives 4 and
            // fails.
            if (parts.Length < 2 || parts.Length > 3)
            {
                return false;
            }

            if (!Ralnovex.Agent.ModuleName.TryParse(parts[0], parts[1], out var parsedModuleName))
            {
                return false;
            }

            moduleName = parsedModuleName;

            if (parts.Length > 2)
            {
                action = parts[2];
            }

            return true;
        }

        /// <inheritdoc />
        public bool Equals(AgentUri other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality uses Uri equality only, so the parsed fields do not take part.
            return Equals(uri, other.uri);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj != null && Equals(obj as AgentUri);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return uri != null ? uri.GetHashCode() : 0;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return uri != null ? uri.ToString() : string.Empty;
        }

        /// <summary>Performs an implicit conversion from <see cref="AgentUri" /> to <see cref="Uri" />.</summary>
        /// <param name="uri">The <see cref="AgentUri" />.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Uri(AgentUri uri)
        {
            return null == uri ? null : uri.Uri;
        }

        /// <summary>
        ///     Overload for = operator.
        /// </summary>
        /// <param name="objA">
        ///     First object to compare.
        /// </param>
        /// <param name="objB">
        ///     Second object to compare.
        /// </param>
        /// <returns>
        ///     <c>true</c> if equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(AgentUri objA, AgentUri objB)
        {
            if (ReferenceEquals(objA, objB))
            {
                return true;
            }

            // When only one side is null, Equals on the non-null side returns false; two nulls
            // were caught by ReferenceEquals.
            return null != objA && objA.Equals(objB);
        }

        /// <summary>
        ///     Overload for the != operator.
        /// </summary>
        /// <param name="objA">
        ///     First object to compare.
        /// </param>
        /// <param name="objB">
        ///     Second object to compare.
        /// </param>
        /// <returns>
        ///     <c>true</c> if different; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(AgentUri objA, AgentUri objB)
        {
            return !(objA == objB);
        }
    }
}
