/*
 * Describes one network adapter through read-only properties: its name, identifier and
 * description, adapter type, operational status, speed, and whether it only receives.
 */
using System.Net.NetworkInformation;

namespace Ralnovex.Common.Utils.Adapters.Net
{
    public interface INetworkInterface
    {
        string Description { get; }
        string Id { get; }
        bool IsReceiveOnly { get; }
        string Name { get; }
        NetworkInterfaceType NetworkInterfaceType { get; }
        OperationalStatus OperationalStatus { get; }
        long Speed { get; }

    }
}
