/*
 * Names the Ubiquiti access point type, adding nothing to AccessPoint.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Models
{
    public class UbiquitiAccessPoint : AccessPoint
    {
    }
}
