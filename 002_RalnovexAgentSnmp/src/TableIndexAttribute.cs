namespace Ralnovex.Agent.Snmp
{
	using System;

	///<summary>
	///The length of the index suffix if the type is a list or array.
	///</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class TableIndexAttribute : Attribute
	{
		///<summary>
		///The length of the index suffix. If zero, uses all remaining.
		///</summary>
		public int Length { get; set; }
	}
}
