/*
 * Access-point model for this controller, adding nothing to AccessPoint.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Models
{
    public class RuckusAccessPoint : AccessPoint
    {
    }
}
