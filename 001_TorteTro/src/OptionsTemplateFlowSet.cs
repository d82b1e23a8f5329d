using System;
using System.Collections.Generic;

namespace TorteTro
{
	/// <summary>
	/// Represents a flow set that contains options templates.
	/// </summary>
	public sealed class OptionsTemplateFlowSet : FlowSet<OptionsTemplate>
	{
		internal OptionsTemplateFlowSet(FlowSetHeader header, IList<OptionsTemplate> list)
			: base(header, list)
		{
			// Rejects any other header type, so the set's contents always match its declared type.
			if (header.FlowSetType != FlowSetType.OptionsTemplate)
				throw new ArgumentException("header.FlowSetType is not 'FlowSetType.OptionsTemplate'.");
		}
	}
}
