using System;
using System.Messaging;

namespace Ralnovex.Common.Messaging.Msmq
{
    /// <summary>
    /// Message queue specific message handle.
    /// </summary>
    [Serializable]
    public sealed class MsmqMessageHandle : IEquatable<MsmqMessageHandle>
    {
        private readonly long lookupId;

        private readonly string id;

        public long LookupId
        {
            get
            {
                return lookupId;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsmqMessageHandle"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        internal MsmqMessageHandle(Message message) : this(message.Id, message.LookupId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsmqMessageHandle"/> class using specified message identifier.
        /// </summary>
        /// <param name="id">The message identifier.</param>
        /// <param name="lookupId">The MSMQ specific lookup ID.</param>
        public MsmqMessageHandle(string id, long lookupId)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            // Identifiers must be 38 to 48 characters long. The lookup-only constructor leaves Id
            // null.
            if (id.Length < MsmqFactory.MinMessageIdLength || id.Length > MsmqFactory.MaxMessageIdLength)
                throw new ArgumentException("Not a valid message identifier.");

            this.id = id;
            this.lookupId = lookupId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsmqMessageHandle"/> class using the specified lookup identifier.
        /// </summary>
        /// <param name="lookupId">The MSMQ specific lookup ID.</param>
        public MsmqMessageHandle(long lookupId)
        {
            this.lookupId = lookupId;
        }

        public bool Equals(MsmqMessageHandle other)
        {
            return other != null && (ReferenceEquals(this, other) || EqualsBase(other));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            MsmqMessageHandle handle = obj as MsmqMessageHandle;
            return handle != null && EqualsBase(handle);
        }

        private bool EqualsBase(MsmqMessageHandle other)
        {
            // Ids are compared case-insensitively. Two lookup-only handles with equal lookup ids
            // compare equal.
            return StringComparer.OrdinalIgnoreCase.Equals(Id, other.Id) && LookupId == other.LookupId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same case-insensitive comparer as equality, so equal handles
                // hash alike.
                return (lookupId.GetHashCode()*397) ^ (id != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(id) : 0);
            }
        }

        public override string ToString()
        {
            return "{Id=" + Id + ",LookupId=" + LookupId + "}";
        }

        public static bool operator ==(MsmqMessageHandle a, MsmqMessageHandle b)
        {
            // Two nulls are equal; a null and a non-null are not.
            return ReferenceEquals(a, b) || (ReferenceEquals(a, null) == false && ReferenceEquals(b, null) == false && a.EqualsBase(b));
        }

        public static bool operator !=(MsmqMessageHandle a, MsmqMessageHandle b)
        {
            return !(a == b);
        }
    }
}
