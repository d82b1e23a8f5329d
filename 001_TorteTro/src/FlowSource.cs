namespace TorteTro
{
    using System;
    using System.Net;

    /// <summary>
    /// Represents the source from a NetFlow packet.
    /// </summary>
    public sealed class FlowSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowSource"/> class.
        /// </summary>
        /// <param name="endPoint">The source <see cref="IPEndPoint"/>.</param>
        /// <param name="id">The observation domain Id.</param>
        public FlowSource(IPEndPoint endPoint, uint id)
        {
            // The endpoint and the observation domain Id together identify a source, and both take
            // part in equality and hashing.
            this.EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
            this.Id = id;
        }

        /// <summary>
        /// Gets the observation domain Id.
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// Gets the source <see cref="IPEndPoint"/>.
        /// </summary>
        public IPEndPoint EndPoint { get; }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The <see cref="FlowSource"/> to compare with the current object.</param>
        private bool Equals(FlowSource other)
        {
            return this.EndPoint.Equals(other.EndPoint) && this.Id == other.Id;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as FlowSource;
            return other != null && this.Equals(other);
        }

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // Multiplying by the prime 397 mixes the endpoint hash before the Id is combined, so
            // swapped values do not collide as easily.
            return (this.EndPoint.GetHashCode() * 397) ^ (int)this.Id;
        }
    }
}
