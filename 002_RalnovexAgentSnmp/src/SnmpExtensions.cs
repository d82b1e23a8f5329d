using System;
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// Common set of extension methods to make interfacing with SharpSnmpLib library more convenient.
    /// </summary>
    public static class SnmpExtensions
    {
        /// <summary>
        /// Transform a list of SNMP variables into a mapping/dictionary of the SNMP OID as the key and the SNMP variable as the value.
        /// </summary>
        /// <param name="variables">List of SNMP variables that will be transformed into a dictionary.</param>
        /// <param name="depth">How far down the tree to split the oid keys with. To flatten a tree (where OIDs contain parent OIDs) you will need to adjust the value accordingly. Must be at least 1.</param>
        /// <param name="ignoreDuplicates">If set to <c>true</c> then ignore any unique key conflicts.</param>
        /// <returns>Dictionary of SNMP variables keyed by the SNMP variable's OID and with the variable as the value.</returns>
        public static IDictionary<ObjectIdentifier, Variable> ToMapping(this IList<Variable> variables,
            int depth = 1, bool ignoreDuplicates = false)
        {
            if (variables == null)
            {
                throw new ArgumentNullException(nameof(variables));
            }
            if (depth < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(depth), "'depth' must be at least 1.");
            }

            var results = new Dictionary<ObjectIdentifier, Variable>();
            foreach (var variable in variables)
            {
                // Each key drops the last `depth` arcs. With depth 1, the OID
                // 1.3.6.1.2.1.2.2.1.10.3 is keyed as 1.3.6.1.2.1.2.2.1.10. GetParentOid throws if
                // fewer than two arcs would remain.
                var oid = variable.Id.GetParentOid(depth);
                // With ignoreDuplicates, the first variable for a key wins and later ones are
                // dropped. Without it, Dictionary.Add throws on a repeated key, for example two
                // rows of the same column at depth 1.
                if (!ignoreDuplicates || !results.ContainsKey(oid))
                {
                    results.Add(oid, variable);
                }
            }

            return results;
        }

        /// <summary>
        /// Transform a list of SNMP variables into a mapping/dictionary of the SNMP OID as the key and the SNMP variable as the value, 
        /// where the table index is removed from the variable OID used to key the mapping/dictionary.
        /// </summary>
        /// <param name="variables">List of SNMP variables that will be transformed into a dictionary.</param>
        /// <param name="tableSelector">Delegate that when given an OID and table data will return the index length of the table entry.</param>
        /// <returns>Dictionary of SNMP variables keyed by the SNMP variable's OID and with the variable as the value.</returns>
        public static IDictionary<ObjectIdentifier, Variable> ToMapping(this IList<Variable> variables,
            ITableIndexSelector tableSelector)
        {
            if (variables == null)
            {
                throw new ArgumentNullException(nameof(variables));
            }
            if (tableSelector == null)
            {
                throw new ArgumentNullException(nameof(tableSelector));
            }

            // Each variable's own index length sets how many arcs are stripped, so the selector
            // must return at least 1. ToDictionary throws on duplicate keys, and there is no
            // option to ignore them here.
            return variables.ToDictionary(v => v.Id.GetParentOid(tableSelector.GetIndexLength(v)), v => v);
        }

        /// <summary>
        /// Appends the specified <paramref name="ids" /> to the numerical representation of <paramref name="oid" />.
        /// </summary>
        /// <param name="oid">The numerical representation of an object identifier.</param>
        /// <param name="ids">The ids to be appended to <paramref name="oid"/>.</param>
        /// <returns>An <see cref="ObjectIdentifier"/> pointing to a valid element in the SNMP tree.</returns>
        public static ObjectIdentifier Append(this ObjectIdentifier oid, params uint[] ids)
        {
            if (oid == null)
            {
                throw new ArgumentNullException(nameof(oid));
            }
            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            // optimization helper
            if (ids.Length == 0)
            {
                // An empty ids array returns the same instance, not a new one.
                return oid;
            }

            var numericalOid = oid.ToNumerical();

            var newIds = new uint[numericalOid.Length + ids.Length];
            Array.Copy(numericalOid, 0, newIds, 0, numericalOid.Length);
            Array.Copy(ids, 0, newIds, numericalOid.Length, ids.Length);

            return new ObjectIdentifier(newIds);
        }

        /// <summary>
        /// Determines the parent OID of the given OID.
        /// </summary>
        /// <param name="oid">The OID.</param>
        /// <param name="depth">The number of parent generations to retrieve. Must be at least 1.</param>
        /// <returns>The parent OID.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="oid"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="depth"/> is less than 1.</exception>
        /// <exception cref="ArgumentException">The parent OID must contain at least 2 identifiers.</exception>
        public static ObjectIdentifier GetParentOid(this ObjectIdentifier oid, int depth = 1)
        {
            if (oid == null)
            {
                throw new ArgumentNullException(nameof(oid));
            }
            if (depth < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(depth), "'depth' must be at least 1.");
            }

            uint[] ids = oid.ToNumerical();
            // For 1.3.6.1.2 with depth 2 this keeps 1.3.6. Depth 3 keeps 1.3, and depth 4 throws
            // below.
            int length = ids.Length - depth;
            // The parent must keep at least two arcs, so removing arcs never reduces an OID below
            // two.
            if (length < 2)
            {
                throw new ArgumentException(
                    "Unable to get the parent for the root as the parent identifier must contain two identifiers.");
            }

            var parentOid = new uint[length];
            Array.Copy(ids, 0, parentOid, 0, length);

            return new ObjectIdentifier(parentOid);
        }

        /// <summary>
        /// From the OID string return the last <paramref name="length"/> table indexes used to reference the table data.
        /// </summary>
        /// <param name="oid">The OID.</param>
        /// <param name="length">The length of indexes to return.</param>
        /// <returns>The table index.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="oid"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="length"/> must be less the the length of the OID.</exception>
        /// <remarks>
        /// If the OID supplied is a scalar then the index values is an empty array.
        /// </remarks>
        public static uint[] GetTableIndex(this ObjectIdentifier oid, int length)
        {
            if (oid == null)
            {
                throw new ArgumentNullException(nameof(oid));
            }

            var ids = oid.ToNumerical();
            // A length equal to the OID length is allowed and returns every arc. A length of 0
            // returns an empty array, which is the scalar case.
            if (length > ids.Length)
            {
                throw new ArgumentException("The length must be less than the length of the oid.", nameof(length));
            }

            // For 1.3.6.1.2.1.2.2.1.10.3 with length 1 this returns [3].
            return ids.Skip(ids.Length - length).ToArray();
        }

        /// <summary>
        /// Determines whether this OID is a descendant of the specified <paramref name="root"/>.
        /// </summary>
        /// <param name="objectIdentifier">The OID.</param>
        /// <param name="root">The potential root.</param>
        /// <returns>If true then OID is a descendant of the specified <paramref name="root"/>.</returns>
        public static bool IsDescendantOf(this ObjectIdentifier objectIdentifier, ObjectIdentifier root)
        {
            if (objectIdentifier == null)
            {
                throw new ArgumentNullException(nameof(objectIdentifier));
            }
            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            var ids = objectIdentifier.ToNumerical();
            var rootIds = root.ToNumerical();

            // An OID equal to the root is not its own descendant, so equal or shorter OIDs return
            // false.
            if (ids.Length <= rootIds.Length)
            {
                return false;
            }

            for (var i = 0; i < rootIds.Length; i++)
            {
                if (ids[i] != rootIds[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Return as a boolean true or false for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The boolean value of the SNMP data.</returns>
        /// <seealso cref="Integer32"/>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="InvalidCastException"><paramref name="data"/> cannot be converted to a boolean value.</exception>
        /// <remarks>
        /// The SNMP (data) type must be an <see cref="Integer32"/> type of value 1 (true) or 2 (false).
        /// </remarks>
        public static bool ToBoolean(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Only Integer32 is accepted, and other integer-like types such as Counter32 are
            // rejected.
            if (!(data is Integer32 integerData))
            {
                throw new InvalidCastException("Cannot cast SNMP data to bool: " + data.GetType());
            }

            var value = integerData.ToInt32();
            // This follows the SNMP TruthValue convention. Any other value, including 0, throws
            // rather than being guessed at.
            switch (value)
            {
                case 1:
                    return true;
                case 2:
                    return false;
                default:
                    throw new InvalidCastException("Integer value cannot be converted to a bool: " + value);
            }
        }

        /// <summary>
        /// Return as a string for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The string value of the SNMP data.</returns>
        /// <seealso cref="OctetString"/>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="InvalidCastException"><paramref name="data"/> cannot be converted to a string.</exception>
        /// <remarks>
        /// The SNMP (data) type must be an <see cref="OctetString"/> type.
        /// </remarks>
        public static string ToStr(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!(data is OctetString strData))
            {
                throw new InvalidCastException("Cannot cast SNMP data to string: " + data.GetType());
            }

            return strData.ToString();
        }

        /// <summary>
        /// Return as a <see cref="ObjectIdentifier"/> for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The <see cref="ObjectIdentifier"/> value of the SNMP data.</returns>
        /// <seealso cref="ObjectIdentifier"/>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="InvalidCastException"><paramref name="data"/> cannot be converted to a object identifier.</exception>
        /// <remarks>
        /// The SNMP (data) type must be an <see cref="ObjectIdentifier"/> type.
        /// </remarks>
        public static ObjectIdentifier ToObjectIdentifier(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!(data is ObjectIdentifier oid))
            {
                throw new InvalidCastException("Cannot cast SNMP data to an ObjectIdentifier: " + data.GetType());
            }

            return oid;
        }

        /// <summary>
        /// Return as an unsigned 32 bit integer for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The unsigned 32 bit integer value of the SNMP data.</returns>
        /// <seealso cref="Counter32"/>
        /// <seealso cref="Gauge32"/>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="InvalidCastException"><paramref name="data"/> cannot be converted to an unsigned 32 bit integer.</exception>
        /// <remarks>
        /// The SNMP (data) type must be a <see cref="Counter32"/> or <see cref="Gauge32"/> type.
        /// </remarks>
        public static uint ToUInt32(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The type code is checked first and then the concrete class, so both must agree.
            // Other unsigned types such as TimeTicks or Counter64 fall to the default and throw.
            switch (data.TypeCode)
            {
                case SnmpType.Counter32:
                    if (!(data is Counter32 counter))
                    {
                        throw new InvalidCastException("Cannot cast SNMP data to UInt32: " + data.GetType());
                    }

                    return counter.ToUInt32();

                case SnmpType.Gauge32:
                    if (!(data is Gauge32 gauge))
                    {
                        throw new InvalidCastException("Cannot cast SNMP data to UInt32: " + data.GetType());
                    }

                    return gauge.ToUInt32();

                default:
                    throw new InvalidCastException("Cannot cast SNMP data to UInt32: " + data.GetType());
            }
        }

        /// <summary>
        /// Return as a 32 bit integer for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The 32 bit integer value of the SNMP data.</returns>
        /// <seealso cref="Integer32"/>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
        /// <exception cref="InvalidCastException"><paramref name="data"/> cannot be converted to a 32 bit integer.</exception>
        /// <remarks>
        /// The SNMP (data) type must be an <see cref="Integer32"/> type.
        /// </remarks>
        public static int ToInt32(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!(data is Integer32 integer))
            {
                throw new InvalidCastException("Cannot cast SNMP data to Int32: " + data.GetType());
            }

            return integer.ToInt32();
        }

        /// <summary>
        /// Return as a <see cref="TimeSpan"/> for the supplied SNMP data.
        /// </summary>
        /// <param name="data">The SNMP data that is to be converted.</param>
        /// <returns>The <see cref="TimeSpan"/> value for the SNMP data.</returns>
        /// <seealso cref="TimeTicks"/>
        /// <seealso cref="Integer32"/>
        /// <exception cref="InvalidCastException">
        /// <para><paramref name="data"/> cannot be converted to a <see cref="TimeSpan"/>.</para>
        /// <para>If the SNMP data is a <see cref="Integer32"/> then its value cannot be negative.</para>
        /// </exception>
        /// <remarks>
        /// The SNMP (data) type must be an <see cref="TimeTicks"/> or <see cref="Integer32"/> type.
        /// </remarks>
        public static TimeSpan ToTimeSpan(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // TimeTicks counts hundredths of a second.
            if (data is TimeTicks ticks)
            {
                return ticks.ToTimeSpan();
            }

            // Cisco created timeticks by using integers instead of timeticks.
            // Cater for this by casting the response as an integer, and if this succeeds, create a timespan
            if (data is Integer32 integer)
            {
                var numberOfTicks = integer.ToInt32();
                // TimeTicks takes a uint, so a negative value would wrap (-1 becomes 4294967295)
                // instead of failing.
                if (numberOfTicks < 0)
                {
                    throw new InvalidCastException(
                        "Cannot cast SNMP data to TimeSpan, its value is less than 0: " + data.GetType());
                }

                ticks = new TimeTicks((uint) numberOfTicks);
                return ticks.ToTimeSpan();
            }

            throw new InvalidCastException("Cannot cast SNMP data to TimeSpan: " + data.GetType());
        }
    }
}
