/*
 * Cellular auto-discovery options carry Display names for showing them. A network-device contract
 * adds a MAC address, cellular details and the chosen option.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Network
{
    public enum AutoDiscoverCellularOptions
    {
        [Display(Name = "None")] None,
        [Display(Name = "Enabled")] Enabled,
        [Display(Name = "Enabled with Cellular Clarity")] EnabledWithCellularClarity
    }

    public interface ICellularGateway : INetworkDevice
    {
        string MacAddress { get; set; }

        CellularDetails CellularDetails { get; }

        AutoDiscoverCellularOptions AutoDiscoverCellular { get; set; }
    }
}
