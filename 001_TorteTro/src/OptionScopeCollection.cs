using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TorteTro
{
	/// <summary>
	/// Serves as a collection of <see cref="OptionScope" /> objects.
	/// </summary>
	public sealed class OptionScopeCollection : ReadOnlyCollection<OptionScope>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionScopeCollection" /> class.
		/// </summary>
		/// <param name="list">A <see cref="IList{T}"/> of <see cref="OptionScope" /> objects.</param>
		public OptionScopeCollection(IList<OptionScope> list)
			: base(list)
		{ }
	}
}
