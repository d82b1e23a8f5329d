using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;

namespace Ralnovex.Common.Messaging.Admin.Credentials
{
    /// <summary>
    /// Credentials kept in a configuration file only in protected form: the serialised value,
    /// encrypted for this machine, as base64 in the encryptedValue attribute.
    /// </summary>
    public sealed class ProtectedCredentials : ConfigurationElement
    {
        private const string KeyEncryptedValue = "encryptedValue";

        [ConfigurationProperty(KeyEncryptedValue, IsRequired = true)]
        public string EncryptedValue
        {
            get { return (string)this[KeyEncryptedValue]; }
            set { this[KeyEncryptedValue] = value; }
        }

        /// <summary>
        /// The credentials object; it must be serialisable.
        /// </summary>
        public object ConfigurationValue
        {
            get
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(EncryptedValue), null, DataProtectionScope.LocalMachine);
                using (var stream = new MemoryStream(data))
                {
                    return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
                }
            }

            set
            {
                using (var stream = new MemoryStream())
                {
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, value);
                    EncryptedValue = Convert.ToBase64String(ProtectedData.Protect(stream.ToArray(), null, DataProtectionScope.LocalMachine));
                }
            }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
