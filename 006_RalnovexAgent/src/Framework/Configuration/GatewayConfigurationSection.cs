using System.Configuration;
using Ralnovex.Common.Messaging.Admin.Credentials;
using Ralnovex.Common.Messaging.Http;
using Ralnovex.Common.Utils.Adapters.Configuration;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// How the agent reaches its gateway, and the credentials that activation stored.
    /// </summary>
    [DefaultSectionName("GatewayConfiguration")]
    public sealed class GatewayConfigurationSection : ConfigurationSection
    {
        private const string KeyHttpSettings = "http";
        private const string KeyCredentials = "credentials";

        [ConfigurationProperty(KeyHttpSettings, IsRequired = true)]
        public HttpSettings HttpSettings
        {
            get { return (HttpSettings)this[KeyHttpSettings]; }
            set { this[KeyHttpSettings] = value; }
        }

        /// <summary>
        /// Null until an activation has stored credentials.
        /// </summary>
        [ConfigurationProperty(KeyCredentials)]
        public ProtectedCredentials Credentials
        {
            get
            {
                var credentials = (ProtectedCredentials)this[KeyCredentials];
                return string.IsNullOrEmpty(credentials.EncryptedValue) ? null : credentials;
            }

            set { this[KeyCredentials] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        /// <summary>
        /// The section is always written whole, so that the values read from the file survive a
        /// save of the values set here.
        /// </summary>
        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, ConfigurationSaveMode.Full);
        }
    }
}
