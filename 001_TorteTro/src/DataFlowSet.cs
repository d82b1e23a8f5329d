using System.Collections.Generic;

namespace TorteTro
{
	/// <summary>
	/// Represents a flow set that contains data records.
	/// </summary>
	public sealed class DataFlowSet : FlowSet<DataRecord>
    {
        internal DataFlowSet(FlowSetHeader header, IList<DataRecord> list)
            : base(header, list)
        {
            // Only Data headers are accepted; any other flow set type throws ArgumentException.
            if (header.FlowSetType != FlowSetType.Data) throw new System.ArgumentException("header.FlowSetType is not 'FlowSetType.Data'.");
        }
    }
}
