/*
 * Serializable data contract naming an agent by folder and name, each required to be non-null for
 * validation.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [Serializable]
    [DataContract]
    public class AgentInformation
    {
        /// <summary>
        /// AllowEmptyStrings lets an empty string pass Required; only null fails validation.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [DataMember]
        public string FolderName { get; set; }

        [Required(AllowEmptyStrings = true)]
        [DataMember]
        public string Name { get; set; }
    }
}
