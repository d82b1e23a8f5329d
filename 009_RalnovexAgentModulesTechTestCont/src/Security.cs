using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// The security information used to query devices by SNMP.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class Security
    {
        /// <summary>
        /// Gets or sets the type of SNMP authentication protocol to use when communicating with the device.
        /// </summary>
        [EnumDataType(typeof(AuthenticationProtocol))]
        [DataMember]
        public AuthenticationProtocol AuthenticationProtocol { get; set; }

        /// <summary>
        /// Gets or sets the encryption key.
        /// </summary>
        [Required]
        [DataMember]
        public string EncryptionKey { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [Required]
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the type of SNMP privacy used when communicating with the device.
        /// </summary>
        [EnumDataType(typeof(PrivacyProtocol))]
        [DataMember]
        public PrivacyProtocol PrivacyProtocol { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [Required]
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Meant for logs: the user name and protocols appear as they are, while the key and
        /// password show only as a fixed mask, or as nothing when unset. That way neither their
        /// value nor their length is written out.
        /// </summary>
        public override string ToString()
        {
            // Eleven is only the starting capacity; the builder grows as needed.
            var builder = new StringBuilder(11);
            builder.Append("User Name: ").Append(UserName);
            builder.Append(" Encryption Key: ").Append(string.IsNullOrEmpty(EncryptionKey) ? string.Empty : "********");
            builder.Append(" Password: ").Append(string.IsNullOrEmpty(Password) ? string.Empty : "********");
            builder.Append(" Auth. Protocol: " + this.AuthenticationProtocol);
            builder.Append(" Priv. Protocol: " + this.PrivacyProtocol);

            return builder.ToString();
        }
    }
}
