namespace TorteTro
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of flow-sets.
    /// </summary>
    public sealed class FlowSetCollection : ReadOnlyCollection<FlowSet>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowSetCollection"/> class.
        /// </summary>
        /// <param name="list">The list of flow-sets to wrap.</param>
        public FlowSetCollection(IList<FlowSet> list)
            : base(list)
        {
        }
    }
}
