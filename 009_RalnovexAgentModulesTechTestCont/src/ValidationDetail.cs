using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Description list of validation errors.
    /// </summary>
    [DataContract]
    public sealed class ValidationDetail
    {
        /// <summary>
        /// Gets or sets the list of errors found by validation.
        /// </summary>
        [DataMember]
        public IList<string> Errors { get; set; }
    }
}
