namespace TorteTro
{
    using System.ComponentModel;

    /// <summary>
    /// Represents a packet flow-sets header (9) or a content header (10 or 23).
    /// </summary>
    public sealed class FlowSetHeader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowSetHeader"/> class.
        /// </summary>
        /// <param name="id">The flow-set Id.</param>
        /// <param name="length">The flow-set length.</param>
        /// <param name="flowSetType">The flow-set type.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="flowSetType"/> is not valid.</exception>
        internal FlowSetHeader(ushort id, ushort length, FlowSetType flowSetType)
        {
            // Only three header kinds are allowed, and FlowSetType.None is rejected along with any
            // other value.
            if (flowSetType != FlowSetType.Template &&
                flowSetType != FlowSetType.OptionsTemplate &&
                flowSetType != FlowSetType.Data)
            {
                throw new InvalidEnumArgumentException(nameof(flowSetType), (int)flowSetType, typeof(FlowSetType));
            }

            this.Id = id;
            this.Length = length;
            this.FlowSetType = flowSetType;
        }

        /// <summary>
        /// Gets the flow-set Id that correlates to the template Id that
        /// that associated with this flow-set.
        /// </summary>
        public ushort Id { get; private set; }

        /// <summary>
        /// Gets the encoded length of the flow-set with the 4 byte header.
        /// </summary>
        public ushort Length { get; private set; }

        /// <summary>
        /// Gets the flow-set type.
        /// </summary>
        public FlowSetType FlowSetType { get; private set; }
    }
}
