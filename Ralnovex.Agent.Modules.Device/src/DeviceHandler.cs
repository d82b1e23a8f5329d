/*
 * Connects the server's messages to one device host. Initialize subscribes to the host's events so
 * that its changes are posted to any gateway. The configuration handler rebuilds the controller
 * trees and passes them to the host. Wait disposes the host once the base wait returns, so events
 * must be hooked before the host reports anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Device.Contracts;
using Ralnovex.Driver;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Agent.Modules.Device
{
    /// <summary>
    /// Hands the server's configuration and discovery requests to the device host, and posts the
    /// host's devices and samples to the gateway.
    /// </summary>
    internal sealed class DeviceHandler : AgentMessageHandler
    {
        private readonly DeviceHost host;
        private readonly DeviceSerializer serializer = new DeviceSerializer();

        public DeviceHandler(DeviceHost host)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public override void Initialize(ModuleContext context)
        {
            base.Initialize(context);
            // ParentId is the parent's id, or null for devices added without a parent.
            host.DevicesAdded += (sender, e) => Post(new DevicesAdded { Devices = serializer.Serialize(e.Devices).ToList(), ParentId = e.Parent?.Id }, GatewayName.Any);
            host.DevicesUpdated += (sender, e) => Post(new DevicesUpdated { Devices = serializer.Serialize(e.Devices).ToList() }, GatewayName.Any);
            host.DevicesDeleted += (sender, e) => Post(new DevicesDeleted { DeviceIds = e.Devices.Select(device => device.Id).ToList() }, GatewayName.Any);
            host.SamplesCollected += (sender, e) =>
            {
                // One message per runtime sample type, named by the type's short name. Example:
                // three samples of two types give two messages.
                foreach (var samples in e.Samples.GroupBy(sample => sample.GetType()))
                {
                    Post(new SamplesCollected { Type = samples.Key.Name, Samples = serializer.Serialize((IEnumerable<Sample>)samples) }, GatewayName.Any);
                }
            };
        }

        /// <summary>
        /// The controllers of the configuration, each with its children and every device with its
        /// watches, replace the running ones; a full configuration also removes the controllers it
        /// does not name.
        /// </summary>
        [KnownMessageType]
        public void Handle(Configuration configuration, CancellationToken cancellationToken)
        {
            // Each entry is deserialized once and kept paired with its device, so that watches and
            // parent id can be applied to that same instance.
            var devices = configuration.Devices.Select(entry => (Entry: entry, Device: serializer.Deserialize(entry.Device))).ToList();
            // Watches are added only to devices that implement IPollable; on any other device they
            // are dropped without error.
            foreach (var (entry, device) in devices.Where(item => !string.IsNullOrEmpty(item.Entry.Watches)))
            {
                (device as IPollable)?.Watches.AddRange(JsonConvert.DeserializeObject<List<Watch>>(entry.Watches));
            }

            // Entries without a parent id are the controllers. Single throws unless exactly one of
            // them has the child's ParentId, so a child's parent must be a controller in the same
            // message, and controller ids must not repeat.
            var controllers = devices.Where(item => string.IsNullOrEmpty(item.Entry.ParentId)).Select(item => item.Device).ToList();
            foreach (var (entry, child) in devices.Where(item => !string.IsNullOrEmpty(item.Entry.ParentId)))
            {
                controllers.Single(controller => controller.Id == entry.ParentId).Children.Add(child);
            }

            // Adding comes before removing. Example: the host has A and B and a full configuration
            // names A and C: A is updated, C added and B removed, while a partial one keeps B.
            host.AddOrUpdate(controllers);
            if (!configuration.IsPartialUpdate)
            {
                host.Remove(host.Devices.Select(device => device.Id).Except(controllers.Select(controller => controller.Id)).ToList());
            }
        }

        [KnownMessageType]
        public void Handle(DeviceDiscovery discovery, CancellationToken cancellationToken)
        {
            // Only the device id is passed; the host finds the device itself.
            host.Discover(discovery.DeviceId);
        }

        public override void Wait()
        {
            base.Wait();
            // The host is disposed only after the base wait has returned.
            host.Dispose();
        }
    }
}
