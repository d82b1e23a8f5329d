using System.Collections.Generic;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp
{
	///<summary>
	///Base class for table mapping. This is for internal use and not for public consumption.
	///</summary>
	public abstract class TableMapper
	{
		///<summary>
		///Gets the selector.
		///</summary>
		///<value>
		///The selector.
		///</value>
		public ITableIndexSelector Selector { get; protected set; }

		///<summary>
		///Gets the table definition.
		///</summary>
		///<value>
		///The table.
		///</value>
		public TableAttribute Table { get; protected set; }

		///<summary>
		///Gets the variables.
		///</summary>
		///<value>
		///The variables.
		///</value>
		public IReadOnlyList<Variable> Variables { get; protected set; }
	}
}
