/*
 * Fault payload for IDiagnosticsModule operations, carrying a list of validation error messages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    [DataContract]
    public sealed class ValidationDetail
    {
        [DataMember]
        public IList<string> Errors { get; set; }
    }
}
