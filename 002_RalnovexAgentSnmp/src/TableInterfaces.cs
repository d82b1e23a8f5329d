using System;
using System.Collections.Generic;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// Turns the index part of a table row's object identifiers into the index property's type.
    /// </summary>
    public interface ITableIndexConverter
    {
        bool CanConvertTo(Type type);

        object Convert(uint[] index, Type type);
    }

    /// <summary>
    /// Finds the row index in a table variable's object identifier.
    /// </summary>
    public interface ITableIndexSelector
    {
        uint[] GetIndex(Variable variable);

        int GetIndexLength(Variable variable);
    }

    public interface IMapper<T>
    {
        T Map(IList<Variable> variables);
    }

    /// <summary>
    /// How a table is read. GetNext asks for one row at a time, GetBulkColumns for a batch of rows
    /// of every column, GetBulkWalk walks the whole table in batches.
    /// </summary>
    public enum TableQueryMethod
    {
        GetNext,
        GetBulkColumns,
        GetBulkWalk,

        // The names the TechTest module (011) gives the same methods.
        Get = GetNext,
        GetBulk = GetBulkColumns,
        GetNonRepeaters = GetBulkColumns,
        Auto = GetBulkColumns,
        Walk = GetBulkWalk,
    }
}
