/*
 * Choices for grouping a controller's child devices, as exposed by IController.ChildGrouping.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public enum DeviceGrouping
    {
        Controller,
        Location,

        // Children not grouped at all.
        None
    }
}
