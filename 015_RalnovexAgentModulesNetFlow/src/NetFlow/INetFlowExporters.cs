/*
 * Defines enumerations for the flow period, for a flow's direction relative to the server and for
 * the server's side; the last two serialize as data contracts. Also declares an exporter registry
 * keyed by IP address, with clear, membership, increment and decrement operations.
 */
using System.Net;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.NetFlow.NetFlow
{
    #region using

    #endregion

    public enum FlowPeriod
    {
        None,
        Minutes,
        Hour
    }

    [DataContract]
    public enum FlowDirection
    {
        [EnumMember]
        Undetermined,

        [EnumMember]
        ToServer,

        [EnumMember]
        FromServer,
    }

    [DataContract]
    public enum ServerLocation
    {
        [EnumMember]
        Undetermined,

        [EnumMember]
        Outside,

        [EnumMember]
        Inside,
    }

    public interface INetFlowExporters
    {
        void Clear();

        bool Contains(IPAddress exporterAddress);

        int Decrement(IPAddress exporterAddress);

        int Increment(IPAddress exporterAddress);
    }
}
