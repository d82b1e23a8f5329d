/*
 * Reports IPSLA capability for Juniper devices without reading any version or capacity from the
 * device: support is logged as present, capacity is fixed at one and version left null. Write
 * access is judged by handing a prepared ping-control row creation list, its matching delete list
 * and the position of the row-status entry to the base query's CanCreateIpslaTest. The variable
 * lists are built once as static read-only collections from column identifiers under the
 * 1.3.6.1.2.1.80.1.2.1 ping control table, each extended by the row identifier pingCtlId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using log4net;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Juniper
{
    internal sealed class JuniperIpslaQuery : IpslaQuery
    {
        internal JuniperIpslaQuery(TechTestRequest request, IList<Binding> bindings, RequestContext context, IManager manager)
            : base(request, bindings, context, manager)
        {
        }

        public override async Task<IpslaInformation> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Juniper has IPSLA.
            log.InfoFormat("Performing IPSLA tests for Juniper devices.");
            // Support is logged unconditionally, before any request to the device is made.
            log.InfoFormat("[{0}] IPSLA supported: true", Context.Binding.EndPoint);

            var createCommand = createPingControlTest;
            var deleteCommand = deletePingControlTest;
            // Position of the last entry in the create list, which is the pingCtlRowStatus
            // variable; with 14 variables this is 13, so the row-status entry must stay last
            // whenever the list is edited.
            var rowStatus = createCommand.Count - 1;

            // Only CanWrite comes from the device; Capacity and Version are constants, so every
            // Juniper device reports the same values apart from writability.
            var info = new IpslaInformation
            {
                Capacity = 1,
                CanWrite = await CanCreateIpslaTest(createCommand, deleteCommand, rowStatus, cancellationToken),
                Version = null,
            };

            LogIpslaInformation(info);
            return info;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Row identifier appended after every column identifier below so that each variable
        /// addresses the same single row of the ping control table.
        /// </summary>
        private static readonly uint[] pingCtlId = { 8, 49, 48, 48, 48, 48, 48, 48, 48 };

        /// <summary>
        /// Static initializers run in textual order, so these identifiers must stay declared above
        /// createPingControlTest and deletePingControlTest, which call Append on them during type
        /// initialization.
        /// </summary>
        private static readonly ObjectIdentifier pingCtlTargetAddressType = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.3.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlTargetAddress = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.4.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlType = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.16.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlDataSize = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.5.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlTimeOut = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.6.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlProbeCount = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.7.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlFrequency = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.10.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlMaxRows = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.11.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlStorageType = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.12.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlDsField = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.22.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlSourceAddressType = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.18.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlSourceAddress = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.19.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlAdminStatus = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.8.9.104.105.103.104.108.105.103.104.116");
        private static readonly ObjectIdentifier pingCtlRowStatus = new ObjectIdentifier("1.3.6.1.2.1.80.1.2.1.23.9.104.105.103.104.108.105.103.104.116");
        /// <summary>
        /// Wrapped in ReadOnlyCollection so callers cannot alter this list, which is shared by
        /// every query instance; each Variable pairs a column-plus-row identifier with the value to
        /// set for that column.
        /// </summary>
        private static readonly IList<Variable> createPingControlTest = new ReadOnlyCollection<Variable>(new List<Variable>
        {
            new Variable(pingCtlTargetAddressType.Append(pingCtlId), new Integer32(1)),
            new Variable(pingCtlTargetAddress.Append(pingCtlId), new OctetString("\x7f\x0\x0\x1", Encoding.ASCII)),
            new Variable(pingCtlType.Append(pingCtlId), new ObjectIdentifier("1.3.6.1.2.1.80.3.1")),
            new Variable(pingCtlDataSize.Append(pingCtlId), new Gauge32(0)),
            new Variable(pingCtlTimeOut.Append(pingCtlId), new Gauge32(5)),
            new Variable(pingCtlProbeCount.Append(pingCtlId), new Gauge32(1)),
            new Variable(pingCtlFrequency.Append(pingCtlId), new Gauge32(300)),
            new Variable(pingCtlMaxRows.Append(pingCtlId), new Gauge32(6)),
            new Variable(pingCtlStorageType.Append(pingCtlId), new Integer32(2)),
            new Variable(pingCtlDsField.Append(pingCtlId), new Gauge32(1)),
            new Variable(pingCtlSourceAddressType.Append(pingCtlId), new Integer32(1)),
            new Variable(pingCtlSourceAddress.Append(pingCtlId), new OctetString(String.Empty)),
            new Variable(pingCtlAdminStatus.Append(pingCtlId), new Integer32(2)),
            new Variable(pingCtlRowStatus.Append(pingCtlId), new Integer32(6)),
        });

        /// <summary>
        /// Holds only the row-status variable for the same row, so it addresses exactly the row
        /// that createPingControlTest sets up.
        /// </summary>
        private static readonly IList<Variable> deletePingControlTest = new ReadOnlyCollection<Variable>(new List<Variable>
        {
            new Variable(pingCtlRowStatus.Append(pingCtlId), new Integer32(6))
        });
    }
}
