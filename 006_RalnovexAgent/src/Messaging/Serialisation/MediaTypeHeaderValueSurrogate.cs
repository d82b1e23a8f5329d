/*
 * A protobuf-net surrogate that stores a MediaTypeHeaderValue as its full header string in field
 * 1, converting null to null both ways.
 */
using ProtoBuf;
using System.Net.Http.Headers;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    [ProtoContract]
    public class MediaTypeHeaderValueSurrogate
    {
        [ProtoMember(1)]
        public string MediaType { get; set; }

        public static implicit operator MediaTypeHeaderValue(MediaTypeHeaderValueSurrogate surrogate)
        {
            // Parse reads back the ToString form, so parameters such as charset survive the round
            // trip; a malformed string makes Parse throw.
            return surrogate == null ? null : MediaTypeHeaderValue.Parse(surrogate.MediaType);
        }

        public static implicit operator MediaTypeHeaderValueSurrogate(MediaTypeHeaderValue value)
        {
            return value == null ? null : new MediaTypeHeaderValueSurrogate { MediaType = value.ToString() };
        }
    }
}
