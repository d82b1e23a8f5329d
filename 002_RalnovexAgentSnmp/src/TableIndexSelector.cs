using System;
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp
{
	///<summary>
	/// Selects the table index of a variable based on the OID length of the table fields.
	///</summary>
	public sealed class TableIndexSelector : ITableIndexSelector
	{
		private readonly int tableOidLength;

		///<summary>
		///Creates a new instance of the <see cref="TableIndexSelector"/>
		///</summary>
		///<param name="tableVariables">Variables in the table.</param>
		///<exception cref="ArgumentNullException">The variables are null</exception>
		///<exception cref="InvalidOperationException">The OIDs in the table variables do not all have the same length</exception>
		public TableIndexSelector(IEnumerable<Variable> tableVariables)
		{
			// Every column OID must have the same number of parts. That shared length is taken as
			// the prefix length, and whatever follows it in a variable's OID is the row index.
			List<int> lengths = tableVariables.Select(variable => variable.Id.ToNumerical().Length).Distinct().ToList();
			// An empty variable list gives a count of 0 and also throws. So a table with no OID
			// columns cannot be built.
			if (lengths.Count != 1)
			{
				throw new InvalidOperationException("Table fields must all have the same OID length");
			}

			this.tableOidLength = lengths[0];
		}

		///<summary>
		/// Gets the table index for the specified variable, using the structure pre-specified by the OIDs of the table
		///</summary>
		///<param name="variable">The variable.</param>
		///<returns>The table index, as a numerical form.</returns>
		public uint[] GetIndex(Variable variable)
		{
			int length = GetIndexLength(variable);
			uint[] index = variable.Id.GetTableIndex(length);
			return index;
		}

		///<summary>
		/// Gets the length of the table index for the specified variable, using the structure pre-specified by the OIDs of the table
		///</summary>
		///<param name="variable">The variable.</param>
		///<returns>The index length, as a numerical form.</returns>
		public int GetIndexLength(Variable variable)
		{
			// For example, a column OID of 11 parts and a variable OID of 15 parts gives an index
			// length of 4. This is not checked: an OID shorter than the column OID gives a
			// negative length.
			return variable.Id.ToNumerical().Length - this.tableOidLength;
		}
	}
}
