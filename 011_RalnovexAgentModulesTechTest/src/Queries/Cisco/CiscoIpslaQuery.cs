/*
 * Checks whether a Cisco device supports IPSLA and builds an IpslaInformation result. One GetNext
 * over two scalar roots reads the version and probe capacity. If that response fails validation,
 * the method returns null and does nothing else. Otherwise it hands two prebuilt lists to the base
 * class's write check. One list creates a test row and the other removes it. Both lists address
 * the same fixed row index, so the delete targets exactly the row the create writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Cisco
{
    internal sealed class CiscoIpslaQuery : IpslaQuery
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Row index appended to every column root below, so all create and delete variables name
        /// the same single row.
        /// </summary>
        private const uint IpslaTestId = 10000000;
        /// <summary>
        /// Scalar roots sent through GetNext, so the agent answers with the first instance under
        /// each rather than the root itself.
        /// </summary>
        private static readonly ObjectIdentifier rttMonApplVersion = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.1.1");
        private static readonly ObjectIdentifier rttMonApplProbeCapacity = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.1.10");
        /// <summary>
        /// Column roots of the test row's tables; each gets IpslaTestId appended to form a full
        /// instance id.
        /// </summary>
        private static readonly ObjectIdentifier rttMonCtrlAdminStatus = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.1.1.9");
        private static readonly ObjectIdentifier rttMonCtrlAdminRttType = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.1.1.4");
        private static readonly ObjectIdentifier rttMonCtrlAdminTag = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.1.1.3");
        private static readonly ObjectIdentifier rttMonCtrlAdminFrequency = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.1.1.6");
        private static readonly ObjectIdentifier rttMonEchoAdminProtocol = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.2.1.1");
        private static readonly ObjectIdentifier rttMonEchoAdminTargetAddress = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.2.1.2");
        private static readonly ObjectIdentifier rttMonEchoAdminTos = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.2.1.9");
        private static readonly ObjectIdentifier rttMonScheduleAdminRttStartTime = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.5.1.2");
        private static readonly ObjectIdentifier rttMonScheduleAdminRttLife = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.5.1.1");
        private static readonly ObjectIdentifier rttMonHistoryAdminNumLives = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.8.1.1");
        private static readonly ObjectIdentifier rttMonHistoryAdminNumBuckets = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.8.1.2");
        private static readonly ObjectIdentifier rttMonHistoryAdminFilter = new ObjectIdentifier("1.3.6.1.4.1.9.9.42.1.2.8.1.4");

        /// <summary>
        /// Read-only because this static list is shared by every query instance; it is passed whole
        /// to the base write check.
        /// </summary>
        private static readonly IList<Variable> createIpslaTest = new List<Variable>
        {
            new Variable(rttMonCtrlAdminStatus.Append(IpslaTestId), new Integer32(4)),
            new Variable(rttMonCtrlAdminRttType.Append(IpslaTestId), new Integer32(1)),
            new Variable(rttMonCtrlAdminTag.Append(IpslaTestId), new OctetString("test")),
            new Variable(rttMonCtrlAdminFrequency.Append(IpslaTestId), new Integer32(300)),
            new Variable(rttMonEchoAdminProtocol.Append(IpslaTestId), new Integer32(2)),
            new Variable(rttMonEchoAdminTargetAddress.Append(IpslaTestId), new OctetString("\u007F\0\0\u0001", Encoding.ASCII)),
            new Variable(rttMonEchoAdminTos.Append(IpslaTestId), new Integer32(1)),
            new Variable(rttMonScheduleAdminRttStartTime.Append(IpslaTestId), new TimeTicks(1)),
            new Variable(rttMonScheduleAdminRttLife.Append(IpslaTestId), new Integer32(1000)),
            new Variable(rttMonHistoryAdminNumLives.Append(IpslaTestId), new Integer32(1)),
            new Variable(rttMonHistoryAdminNumBuckets.Append(IpslaTestId), new Integer32(6)),
            new Variable(rttMonHistoryAdminFilter.Append(IpslaTestId), new Integer32(2))
        }.AsReadOnly();

        /// <summary>
        /// Touches only the status column of the same row, which is the column the create list also
        /// sets first.
        /// </summary>
        private static readonly IList<Variable> deleteIpslaTest = new List<Variable>
        {
            new Variable(rttMonCtrlAdminStatus.Append(IpslaTestId), new Integer32(6))
        }.AsReadOnly();

        /// <summary>
        /// The field shares its name with the result type: as a value it means this list, and in
        /// type positions it means the class. The data is null because only the ids matter for a
        /// GetNext request.
        /// </summary>
        public static IList<Variable> IpslaInformation = new List<Variable>
        {
            new Variable(rttMonApplVersion, null),
            new Variable(rttMonApplProbeCapacity, null)
        };

        internal CiscoIpslaQuery(TechTestRequest request, IList<Binding> bindings, RequestContext context, IManager manager)
            : base(request, bindings, context, manager)
        {
        }

        public override async Task<IpslaInformation> ExecuteAsync(CancellationToken cancellationToken)
        {
            log.InfoFormat("Performing IPSLA tests for Cisco devices.");
            // GetNext returns the object following each root, which may lie outside it on devices
            // without the MIB, hence the check that follows.
            ISnmpMessage response = await Manager.GetNextAsync(IpslaInformation, Context, cancellationToken);
            if (!IsValidGetNextResponse(IpslaInformation, response.Variables()))
            {
                log.InfoFormat("[{0}] IPSLA supported: false (the response does not contain the required variables)", Context.Binding.EndPoint);
                // Callers receive null rather than a result with zero capacity when IPSLA is not
                // supported.
                return null;
            }

            log.InfoFormat("[{0}] IPSLA supported: true", Context.Binding.EndPoint);
            IDictionary<ObjectIdentifier, Variable> map = response.Pdu().Variables.ToMapping();
            // Each value is the instance found under its requested root, which the response is
            // expected to hold once it passed the check above.
            Variable probeCapacityVariable = map.Values.First(v => v.Id.IsDescendantOf(rttMonApplProbeCapacity));
            Variable versionVariable = map.Values.First(v => v.Id.IsDescendantOf(rttMonApplVersion));
            // The direct cast throws InvalidCastException if the agent returns a type other than
            // Integer32 for the capacity.
            int capacity = ((Lextm.SharpSnmpLib.Integer32)probeCapacityVariable.Data).ToInt32();
            string version = versionVariable.Data.ToString();

            IList<Variable> createVariables = createIpslaTest;
            IList<Variable> deleteVariables = deleteIpslaTest;
            int expectedValue = 0;
            // Runs after the read-only probe, so Capacity and Version are reported whether or not
            // writing is allowed.
            bool canWrite = await CanCreateIpslaTest(createVariables, deleteVariables, expectedValue, cancellationToken);

            IpslaInformation result = new IpslaInformation { Capacity = capacity, CanWrite = canWrite, Version = version };
            LogIpslaInformation(result);
            return result;
        }
    }
}
