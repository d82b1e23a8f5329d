using System.Diagnostics;

namespace TorteTro
{
	/// <summary>
	/// Specifies the header of an option scope field in an options template.
	/// </summary>
	[DebuggerDisplay("Type: {OptionScopeType} Length: {Length} Enterprise Number: {EnterpriseNumber}")]
	public sealed class OptionScope
	{
		/// <summary>
		/// Scopes that are not enterprise-specific get enterprise number 0.
		/// </summary>
		internal OptionScope(OptionScopeType optionScopeType, ushort length)
			: this(optionScopeType, length, 0)
		{}

		/// <summary>
		/// Internal, so only readers in this assembly create scopes.
		/// </summary>
		internal OptionScope(OptionScopeType optionScopeType, ushort length, uint enterpriseNumber)
		{
			OptionScopeType = optionScopeType;
			Length = length;
			EnterpriseNumber = enterpriseNumber;
		}

		/// <summary>
		/// The Enterprise Number of the enterprise that is responsible for this type.  If the Information Element is not enterprise-specific, the value of both the A and the Type fields MUST be zero.
		/// </summary>
		public uint EnterpriseNumber { get; private set; }

		/// <summary>
		/// Gets the length of this type in the containing template or data record in bytes.
		/// </summary>
		public ushort Length { get; private set; }

		/// <summary>
		/// Gets the Information Element identifier + the enterprise flag and enterprise number.
		/// </summary>
		public OptionScopeType OptionScopeType { get; private set; }
	}
}
