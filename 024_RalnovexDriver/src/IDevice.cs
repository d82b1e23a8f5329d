/*
 * Identifiable device with an enabled flag, a description and a child collection. It raises events
 * when devices are added, updated or deleted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver
{
    public interface IDevice : IIdentifiable
    {
        event EventHandler<DevicesAddedEventArgs> DevicesAdded;

        event EventHandler<DevicesUpdatedEventArgs> DevicesUpdated;

        event EventHandler<DevicesDeletedEventArgs> DevicesDeleted;

        DeviceCollection Children { get; }

        bool Enabled { get; set; }

        string Description { get; set; }
    }
}
