/*
 * Sealed serializable piece of a file: raw bytes, the source path, and a flag marking the final
 * chunk.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public sealed class FileChunk
    {
        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public bool IsLastChunk { get; set; }

        [DataMember]
        public string SourcePath { get; set; }
    }
}
