using System.Collections.Generic;
using Ralnovex.Driver.Meraki.Api.v1.Dto;

namespace Ralnovex.Driver.Meraki.Api.v1.Simulation
{
    /// <summary>
    /// One simulated dashboard account, chosen by its API key: its organisations, and the devices
    /// of each organisation by organisation id.
    /// </summary>
    public class SimulatedEnvironment
    {
        public string ApiKey { get; set; }

        public bool IsValidApiKey { get; set; }

        public List<OrganizationDto> Organizations { get; set; }

        public Dictionary<string, List<DeviceDto>> Devices { get; set; }
    }
}
