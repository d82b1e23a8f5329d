/*
 * Turns an SNMP table row index into an int row key, the only target type it accepts, by taking
 * the first sub-identifier and ignoring the rest.
 */
using System;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.DrayTek
{
    internal sealed class DrayTekInterfaceIndexConverter : ITableIndexConverter
    {
        public bool CanConvertTo(Type type)
        {
            return type == typeof(int);
        }

        public object Convert(uint[] index, Type type)
        {
            if (index == null)
            {
                throw new ArgumentNullException("index");
            }

            if (index.Length == 0)
            {
                throw new ArgumentException("The index cannot be zero-length.", "index");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type != typeof(int))
            {
                throw new NotSupportedException(String.Format("Cannot convert index to {0}.", type));
            }

            // Index {7, 3} gives 7; a sub-identifier above int.MaxValue makes Convert.ToInt32
            // throw OverflowException.
            return System.Convert.ToInt32(index[0]);
        }
    }
}
