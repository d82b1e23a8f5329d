/*
 * Describes a message header: content length, source and destination, identifier, creation time,
 * correlation identifier, media type and time to live. The class supports three serialisation
 * styles. DataContract and protobuf-net use the public properties, while the ISerializable
 * constructor and GetObjectData use named entries. Every setter goes through SetOrThrowIfReadOnly,
 * so after MakeReadOnly the header can no longer change. Equality and hashing compare all eight
 * properties by value. Because they read mutable state, a header used as a dictionary key should
 * be made read-only first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Security;
using Ralnovex.Agent.Utils;
using ProtoBuf;

namespace Ralnovex.Agent.Messaging
{
    [DataContract]
    [Serializable]
    [ProtoContract]
    public sealed class MessageHeader : IEquatable<MessageHeader>, ISerializable
    {
        /// <summary>
        /// Leaves every property null and the header writable, as DataContract, protobuf-net and
        /// the object initialisers in MessageEnvelopeFactory expect.
        /// </summary>
        public MessageHeader()
        {
        }

        // Cloning operation
        public MessageHeader(MessageHeader other)
        {
            if (other is null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Copies references, so Source, Destination and MediaType objects are shared with the
            // original. isReadOnly is not copied, which means a clone of a read-only header is
            // writable.
            ContentLength = other.ContentLength;
            CorrelationIdentifier = other.CorrelationIdentifier;
            CreationDate = other.CreationDate;
            Destination = other.Destination;
            Identifier = other.Identifier;
            Source = other.Source;
            MediaType = other.MediaType;
            TimeToLive = other.TimeToLive;
        }

        // Deserialise
        private MessageHeader(SerializationInfo info, StreamingContext context)
        {
            // Any failure, such as a missing entry or an unparsable media type, is rethrown as a
            // SerializationException that wraps the cause.
            try
            {
                ContentLength = (int?)info.GetValue("ContentLength", typeof(int?));
                Source = (AgentUri)info.GetValue("Source", typeof(AgentUri));
                Destination = (AgentUri)info.GetValue("Destination", typeof(AgentUri));
                Identifier = info.GetString("Identifier");
                CreationDate = (DateTimeOffset?)info.GetValue("CreationDate", typeof(DateTimeOffset?));
                CorrelationIdentifier = info.GetString("CorrelationIdentifier");
                
                // The media type travels as its string form and is parsed back; a null string
                // leaves MediaType null.
                var mediaTypeString = info.GetString("MediaType");
                if (mediaTypeString != null)
                {
                    MediaType = MediaTypeHeaderValue.Parse(mediaTypeString);
                }

                TimeToLive = (TimeSpan?)info.GetValue("TimeToLive", typeof(TimeSpan?));
            }
            catch (Exception exception)
            {
                throw new SerializationException("Could not deserialise message header.", exception);
            }
        }

        /// <summary>
        /// Writes the same eight named entries that the deserialisation constructor reads; the
        /// names on both sides must stay in step.
        /// </summary>
        [SecurityCritical]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            info.AddValue("ContentLength", ContentLength, typeof(int?));
            info.AddValue("Source", Source, typeof(AgentUri));
            info.AddValue("Destination", Destination, typeof(AgentUri));
            info.AddValue("Identifier", Identifier, typeof(string));
            info.AddValue("CreationDate", CreationDate, typeof(DateTimeOffset?));
            info.AddValue("CorrelationIdentifier", CorrelationIdentifier, typeof(string));
            info.AddValue("MediaType", MediaType != null ? MediaType.ToString() : null, typeof(MediaTypeHeaderValue));
            info.AddValue("TimeToLive", TimeToLive, typeof(TimeSpan?));
        }

        /// <summary>
        /// Excluded from every serialiser, so a deserialised header always starts writable.
        /// </summary>
        [IgnoreDataMember, ProtoIgnore]
        private bool isReadOnly;

        [IgnoreDataMember, ProtoIgnore]
        public bool IsReadOnly => this.isReadOnly;

        /// <summary>
        /// One-way switch: nothing in the class sets the flag back to false.
        /// </summary>
        public void MakeReadOnly()
        {
            this.isReadOnly = true;
        }

        /// <summary>
        /// Backing fields are ignored by the serialisers so that only the public properties are
        /// written, each under its own tag or name.
        /// </summary>
        [IgnoreDataMember, ProtoIgnore]
        private int? contentLength;

        [IgnoreDataMember, ProtoIgnore]
        private AgentUri source;

        [IgnoreDataMember, ProtoIgnore]
        private AgentUri destination;

        [IgnoreDataMember, ProtoIgnore]
        private string identifier;

        [IgnoreDataMember, ProtoIgnore]
        private DateTimeOffset? creationDate;

        [IgnoreDataMember, ProtoIgnore]
        private string correlationIdentifier;

        [IgnoreDataMember, ProtoIgnore]
        private MediaTypeHeaderValue mediaType;

        [IgnoreDataMember, ProtoIgnore]
        private TimeSpan? timeToLive;

        /// <summary>
        /// CallerMemberName fills in the property name, so the exception says which setter was
        /// called on the read-only header.
        /// </summary>
        private void SetOrThrowIfReadOnly<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null)
        {
            if (this.isReadOnly)
            {
                throw new InvalidOperationException($"Message header is read only, cannot set property: {propertyName}");
            }

            backingField = value;
        }

        /// <summary>
        /// ProtoMember numbers 1 to 8 are the protobuf wire tags; renumbering one would make
        /// earlier serialised headers read into the wrong property.
        /// </summary>
        [DataMember, ProtoMember(1)]
        public int? ContentLength
        {
            get => this.contentLength;
            set
            {
                if (this.contentLength.HasValue && (this.contentLength < 0))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Content length must be non-negative.");
                }

                SetOrThrowIfReadOnly(ref this.contentLength, value);
            }
        }

        [DataMember, ProtoMember(2)]
        public AgentUri Source
        {
            get => this.source;
            set => SetOrThrowIfReadOnly(ref this.source, value);
        }

        [DataMember, ProtoMember(3)]
        public AgentUri Destination
        {
            get => this.destination;
            set => SetOrThrowIfReadOnly(ref this.destination, value);
        }
        
        [DataMember, ProtoMember(4)]
        public string Identifier
        {
            get => this.identifier;
            set => SetOrThrowIfReadOnly(ref this.identifier, value);
        }

        [DataMember, ProtoMember(5)]
        public DateTimeOffset? CreationDate
        {
            get => this.creationDate;
            set => SetOrThrowIfReadOnly(ref this.creationDate, value);
        }

        [DataMember, ProtoMember(6)]
        public string CorrelationIdentifier
        {
            get => this.correlationIdentifier;
            set => SetOrThrowIfReadOnly(ref this.correlationIdentifier, value);
        }

        [DataMember, ProtoMember(7)]
        public MediaTypeHeaderValue MediaType
        {
            get => this.mediaType;
            set => SetOrThrowIfReadOnly(ref this.mediaType, value);
        }

        [DataMember, ProtoMember(8)]
        public TimeSpan? TimeToLive
        {
            get => this.timeToLive;
            set
            {
                // Null means no time to live; zero or negative values throw, and that check runs
                // before the read-only check.
                if (value.HasValue && (value <= TimeSpan.Zero))
                {
                    throw new ArgumentOutOfRangeException("value", value, "Time to live must be a positive non-zero value.");
                }

                SetOrThrowIfReadOnly(ref this.timeToLive, value);
            }
        }

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override bool Equals(object obj)
        {
            // Calls the static object.Equals, so obj == null returns false without calling this
            // override again.
            if (Equals(obj, null))
            {
                return false;
            }
            
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            return (obj is MessageHeader another) && EqualsInternal(another);
        }

        public bool Equals(MessageHeader other)
        {
            if (Equals(other, null))
            {
                return false;
            }

            return ReferenceEquals(this, other) || EqualsInternal(other);
        }

        /// <summary>
        /// Nullable and string fields compare by value, with two nulls counting as equal; MediaType
        /// and the URIs use their own Equals.
        /// </summary>
        private bool EqualsInternal(MessageHeader other)
        {
            return    
                ContentLength.Equals(other.ContentLength) &&
                Equals(Source, other.Source) &&
                Equals(Destination, other.Destination) &&
                string.Equals(Identifier, other.Identifier) &&
                CreationDate.Equals(other.CreationDate) &&
                string.Equals(CorrelationIdentifier, other.CorrelationIdentifier) &&
                Equals(MediaType, other.MediaType) &&
                TimeToLive.Equals(other.TimeToLive);
        }

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override int GetHashCode()
        {
            // Multiplying by 397 before each XOR makes the result depend on field order, and int
            // overflow wraps. For example, ContentLength 10 gives 10, then 3970 XOR Source's hash.
            var hashCode = ContentLength.GetHashCode();
            hashCode = (hashCode * 397) ^ (!Equals(null, Source) ? Source.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (!Equals(null, Destination) ? Destination.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Identifier != null ? Identifier.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ CreationDate.GetHashCode();
            hashCode = (hashCode * 397) ^ (CorrelationIdentifier != null ? CorrelationIdentifier.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (MediaType != null ? MediaType.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ TimeToLive.GetHashCode();

            return hashCode;
        }

        public override string ToString()
        {
            // Reflects over all readable non-indexed public properties, including IsReadOnly, and
            // prints null ones as "<null>", e.g. "ContentLength: 10, Source: <null>, ...".
            return string.Join(", ",
                GetType()
                    .GetProperties()
                    .Where(p => p.CanRead && (p.GetIndexParameters().Length == 0))
                    .Select(p => p.Name + @": " + (p.GetValue(this) ?? "<null>")));
        }

        public static bool operator ==(MessageHeader h1, MessageHeader h2)
        {
            // ReferenceEquals covers two nulls or the same instance; if exactly one side is null,
            // the result is false.
            return ReferenceEquals(h1, h2) || (!Equals(null, h1) && !Equals(null, h2) && h1.EqualsInternal(h2));
        }

        public static bool operator !=(MessageHeader h1, MessageHeader h2)
        {
            return !(h1 == h2);
        }
    }
}
