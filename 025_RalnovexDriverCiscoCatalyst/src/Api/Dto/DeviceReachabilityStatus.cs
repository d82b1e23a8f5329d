/*
 * Lists the raw text values of a device's reachability field, for comparison with
 * DeviceStatus.Reachability.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    class DeviceReachabilityStatus
    {
           public const string Reachable = "reachable";
           public const string UnReachable = "unreachable";
    }
}
