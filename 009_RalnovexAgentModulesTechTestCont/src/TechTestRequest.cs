using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Request for a full device test. The Include flags choose which parts the response holds.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class TechTestRequest : SnmpRequest
    {
        /// <summary>
        /// Both interface kinds are included unless the caller turns one off. The deserializer does
        /// not run this constructor, so a message that omits these flags leaves them false.
        /// </summary>
        public TechTestRequest()
        {
            IncludePhysicalInterfaces = true;
            IncludeVirtualInterfaces = true;
        }

        /// <summary>
        /// Gets or sets the id of the stage item that triggered this test event.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? StageItemId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the gateway should be included in the result. By
        /// default this value is false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IncludeGatewayAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IP address on interfaces should be included in the result. By
        /// default this value is false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IncludeInterfaceAddresses { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether physical interfaces should be included in the result. By
        /// default this value is true.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IncludePhysicalInterfaces { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether virtual interfaces should be included in the result. By
        /// default this value is true.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IncludeVirtualInterfaces { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is an outage watch event.
        /// </summary>
        [DataMember]
        [Required]
        public bool IsWatch { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of interfaces to be included in the result. This value should
        /// be used to limit the number of interfaces when querying a switch.
        /// </summary>
        [DataMember]
        [Range(minimum: 0, maximum: int.MaxValue)]
        public int MaxInterfaces { get; set; }

        /// <summary>
        /// Gets or sets the type of technology test being being observed.
        /// </summary>
        [EnumDataType(typeof(TechTestType))]
        [DataMember]
        public TechTestType TestType { get; set; }
    }
}
