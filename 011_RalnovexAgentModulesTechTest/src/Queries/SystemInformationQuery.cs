/*
 * Reads the standard MIB-II system group from one device. A single GETNEXT request carries the six
 * system-group OIDs, so each answer is the first instance after its base OID.
 * SystemInformationMapper then turns the answers into SystemInformation. Instances come only from
 * Create, with an existing RequestContext and manager, and the context's endpoint tags each log
 * line.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
	internal sealed class SystemInformationQuery : SnmpQuery<SystemInformation>
	{
		public static readonly ObjectIdentifier SysDescr = new ObjectIdentifier("1.3.6.1.2.1.1.1");
		public static readonly ObjectIdentifier SysObjectId = new ObjectIdentifier("1.3.6.1.2.1.1.2");
		public static readonly ObjectIdentifier SysUpTime = new ObjectIdentifier("1.3.6.1.2.1.1.3");
		public static readonly ObjectIdentifier SysContact = new ObjectIdentifier("1.3.6.1.2.1.1.4");
		public static readonly ObjectIdentifier SysName = new ObjectIdentifier("1.3.6.1.2.1.1.5");
		public static readonly ObjectIdentifier SysLocation = new ObjectIdentifier("1.3.6.1.2.1.1.6");

		/// <summary>
		/// The variables hold only OIDs, with no values, to serve as the request list; the list is
		/// read-only and shared by every instance.
		/// </summary>
		private static readonly IList<Variable> systemInformation = new ReadOnlyCollection<Variable>(
			new List<Variable>
			{
				new Variable(SysDescr),
				new Variable(SysObjectId),
				new Variable(SysUpTime),
				new Variable(SysContact),
				new Variable(SysName),
				new Variable(SysLocation),
			});

		/// <summary>
		/// The only way to build an instance, since the constructor is private; the context must
		/// already be bound to its endpoint.
		/// </summary>
		public static SystemInformationQuery Create(RequestContext context, IManager manager)
		{
			return new SystemInformationQuery(context, manager);
		}

		private SystemInformationQuery(RequestContext context, IManager manager)
			: base(context, manager) { }

		public override async Task<SystemInformation> ExecuteAsync(CancellationToken cancellationToken)
		{
			log.InfoFormat("[{0}] Retrieving system information.", Context.Binding.EndPoint);

			var response = await Manager.GetNextAsync(systemInformation, Context, cancellationToken);
			// If sysObjectID is missing from the response, the mapper throws
			// NotSupportedException, which propagates out of this method.
			var information = SystemInformationMapper.Instance.Map(response.Variables());
			// The guard skips seven formatting calls when info logging is off.
			if (log.IsInfoEnabled)
			{
				log.InfoFormat("[{0}] Contact: {1}", Context.Binding.EndPoint, information.Contact);
				log.InfoFormat("[{0}] Description: {1}", Context.Binding.EndPoint, information.Description);
				log.InfoFormat("[{0}] EnterpriseNumber: {1}", Context.Binding.EndPoint, information.EnterpriseNumber);
				log.InfoFormat("[{0}] Location: {1}", Context.Binding.EndPoint, information.Location);
				log.InfoFormat("[{0}] Name: {1}", Context.Binding.EndPoint, information.Name);
				log.InfoFormat("[{0}] ObjectId: {1}", Context.Binding.EndPoint, information.ObjectId);
				log.InfoFormat("[{0}] Uptime: {1}", Context.Binding.EndPoint, information.Uptime);
			}
			return information;
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
