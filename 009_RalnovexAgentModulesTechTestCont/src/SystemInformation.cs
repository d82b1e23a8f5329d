using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// SNMP System Information
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class SystemInformation
    {
        /// <summary>
        /// Gets or sets the description of the SNMP device.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [Oid("1.3.6.1.2.1.1.1")]
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the object id that represents the device being queried.
        /// </summary>
        [Required]
        [Oid("1.3.6.1.2.1.1.2")]
        [DataMember]
        public string ObjectId { get; set; }

        /// <summary>
        /// The upper bound is TimeSpan.MaxValue, so any non-negative uptime passes.
        /// </summary>
        [Oid("1.3.6.1.2.1.1.3")]
        [Range(typeof(TimeSpan), "00:00:00", "10675199.02:48:05.4775807")]
        [DataMember]
        public TimeSpan Uptime { get; set; }

        /// <summary>
        /// Contact, Name and Location may be empty strings but not null, because devices often
        /// leave them blank.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [Oid("1.3.6.1.2.1.1.4")]
        [DataMember]
        public string Contact { get; set; }

        [Required(AllowEmptyStrings = true)]
        [Oid("1.3.6.1.2.1.1.5")]
        [DataMember]
        public string Name { get; set; }

        [Required(AllowEmptyStrings = true)]
        [Oid("1.3.6.1.2.1.1.6")]
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the enterprise number of the SNMP device.
        /// </summary>
        public EnterpriseNumber EnterpriseNumber
        {
            // The cast accepts any int, so an unlisted enterprise number gives an unnamed enum
            // value rather than an error.
            get
            {
                return (EnterpriseNumber)EnterpriseNumberValue;
            }
            set
            {
                // Only EnterpriseNumberValue is serialized, so numbers outside the enum still
                // cross the wire intact.
                EnterpriseNumberValue = (int)value;
            }
        }

        [DataMember]
        public int EnterpriseNumberValue { get; set; }
    }
}
