/*
 * Turns the variables from the system-information query into a SystemInformation, looked up by the
 * six system-group OIDs. Only sysObjectID is required; the other fields fall back to null, or to
 * zero uptime, and one shared instance is exposed through Instance.
 */
using System;
using System.Collections.Generic;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
	internal sealed class SystemInformationMapper : IMapper<SystemInformation>
	{
		private SystemInformationMapper() {}

		public SystemInformation Map(IList<Variable> variables)
		{
			if (variables == null)
				throw new ArgumentNullException("variables");

			var mapping = variables.ToMapping(1, true);
			var description = GetValue(mapping, SystemInformationQuery.SysDescr);
			var objectId = GetValue(mapping, SystemInformationQuery.SysObjectId, required: true);
			var uptime = GetValue(mapping, SystemInformationQuery.SysUpTime);
			var contact = GetValue(mapping, SystemInformationQuery.SysContact);
			var name = GetValue(mapping, SystemInformationQuery.SysName);
			var location = GetValue(mapping, SystemInformationQuery.SysLocation);

			// Text values lose trailing NUL characters. EnterpriseNumber is the arc at index 6 of
			// sysObjectID, so 1.3.6.1.4.1.12345.1.2 yields 12345.
			return new SystemInformation
			{
				Description = description?.ToString().TrimEnd('\0'),
				ObjectId = objectId.ToString().TrimEnd('\0'),
				EnterpriseNumber = (EnterpriseNumber)objectId.ToObjectIdentifier().ToNumerical()[6],
				Uptime = uptime != null
					? uptime.ToTimeSpan()
					: TimeSpan.Zero,
				Contact = contact?.ToString().TrimEnd('\0'),
				Name = name?.ToString().TrimEnd('\0'),
				Location = location?.ToString().TrimEnd('\0'),
			};
		}

		/// <summary>
		/// A missing OID returns null unless it is required, in which case NotSupportedException
		/// stops the whole mapping.
		/// </summary>
		private static ISnmpData GetValue(IDictionary<ObjectIdentifier, Variable> mapping, ObjectIdentifier oid, bool required = false)
		{
			if (mapping.TryGetValue(oid, out var variable))
			{
				return variable.Data;
			}

			if (required)
			{
				throw new NotSupportedException("Unable to get variable with OID: " + oid);
			}
			return null;
		}

		public static IMapper<SystemInformation> Instance { get; } = new SystemInformationMapper();
	}
}
