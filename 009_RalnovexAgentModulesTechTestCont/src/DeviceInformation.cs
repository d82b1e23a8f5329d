/*
 * Serializable data contract that identifies a device by its address, folder and read-only
 * community string, each required to be non-null but allowed to be empty.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [Serializable]
    [DataContract]
    public class DeviceInformation
    {
        [Required(AllowEmptyStrings = true)]
        [DataMember]
        public string CommunityRO { get; set; }

        /// <summary>
        /// Stored as given; this type does no parsing or address checking.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [DataMember]
        public string DeviceAddress { get; set; }

        [Required(AllowEmptyStrings = true)]
        [DataMember]
        public string FolderName { get; set; }
    }
}
