/*
 * Drives the Device module end to end: DriverLoader loads the driver assemblies from the test
 * folder, a DeviceModule holding one DeviceHandler is initialized with a router that records into
 * posted, and each test sends it a Configuration and reads back what it posts. Send hands one
 * envelope to Handle, so exceptions thrown while handling reach the test. Next pulls posted
 * envelopes in order, dropping any of another type or not matching, until one fits. Dispose
 * cancels the shared token and then waits for the module to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Device.Contracts;
using Ralnovex.Driver;
using Ralnovex.Driver.Samples;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Agent.Modules.Device.Tests
{
    /// <summary>
    /// The module as DeviceAgentService builds it, with the drivers beside the tests loaded (the
    /// program loads those beside itself), fed the server's messages, with what it posts collected.
    /// </summary>
    public sealed class DeviceModuleTests : IDisposable
    {
        private readonly BlockingCollection<IMessageEnvelope> posted = new BlockingCollection<IMessageEnvelope>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly IAgentModule module;

        public DeviceModuleTests()
        {
            // Drivers are loaded before the module is built, because the configuration names
            // TestController's type; the refusal test shows that a type from an assembly that is
            // not loaded makes handling throw.
            var loader = new DriverLoader();
            loader.Initialize();
            loader.Load(AppDomain.CurrentDomain.BaseDirectory, false);
            module = new DeviceModule(new IAgentModule[] { new DeviceHandler(new DeviceHost()) });
            module.Initialize(new ModuleContext(new ModuleName("Device", new Version(8, 2, 0, 0)), new RecordingRouterManager(posted), stop.Token));
        }

        private void Send(object content)
        {
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(content);
            envelope.Header.Source = AgentUri.Parse("gateway://standin/Device/8.2.0.0");
            envelope.Header.Destination = AgentUri.Parse("agent://ABC234/Device/8.2.0.0/Configure");
            module.Handle(envelope, stop.Token);
        }

        private T Next<T>(Func<T, bool> match)
        {
            // Each wait is up to 10 s from the last envelope taken, so the total can run longer
            // than 10 s; envelopes skipped here are gone for later calls.
            while (posted.TryTake(out var envelope, TimeSpan.FromSeconds(10)))
            {
                if (MessageEnvelopeFactory.Default.HasContentType<T>(envelope))
                {
                    var content = MessageEnvelopeFactory.Default.ReadContentAs<T>(envelope);
                    if (match(content))
                    {
                        // Every matched message must be addressed to any gateway, with its content
                        // type's name as the last segment of the address.
                        Assert.Equal("gateway://any/Device/8.2.0.0/" + typeof(T).Name, envelope.Header.Destination.ToString(), ignoreCase: true);
                        return content;
                    }
                }
            }

            throw new TimeoutException("No " + typeof(T).Name + " was posted.");
        }

        [Fact]
        public void AConfiguredControllerIsDiscoveredPolledAndRemoved()
        {
            var controller = new TestController("controller-1") { Name = "Lab controller", Enabled = true };
            // Watch 5 names the controller by its id written as a JSON string; its id comes back
            // as watchId in the samples.
            var watches = new[] { new Watch { Id = 5, ApiId = "\"controller-1\"", Type = WatchType.DeviceStatus } };
            Send(new Configuration { Devices = { new DeviceConfiguration { Device = new DeviceSerializer().Serialize(controller), Watches = JsonConvert.SerializeObject(watches) } } });

            var added = Next<DevicesAdded>(message => message.ParentId == "controller-1");
            Assert.Equal("edge-1", JObject.Parse(added.Devices.Single())["id"].Value<string>());

            var samples = Next<SamplesCollected>(message => message.Type == nameof(DeviceStatusSample));
            Assert.Equal(5, JArray.Parse(samples.Samples).First()["watchId"].Value<int>());

            // A full configuration without it stops the controller: its polls end.
            Send(Configuration.Empty());
            // TryTake without a timeout returns at once when the collection is empty, so this only
            // drains what has been posted so far.
            while (posted.TryTake(out _))
            {
            }

            // 2.5 s covers more than two of TestController's 1 s poll intervals, so a poll that
            // was still running would have posted samples by now.
            Thread.Sleep(2500);
            Assert.DoesNotContain(posted, envelope => MessageEnvelopeFactory.Default.HasContentType<SamplesCollected>(envelope));
        }

        [Fact]
        public void AConfigurationNamingAnUnloadedDriverIsRefused()
        {
            var json = "{\"$type\":\"Ralnovex.Driver.Missing.Controller, Ralnovex.Driver.Missing\",\"id\":\"c-2\",\"name\":\"Missing\"}";
            Assert.ThrowsAny<Exception>(() => Send(new Configuration { Devices = { new DeviceConfiguration { Device = json } } }));
        }

        public void Dispose()
        {
            stop.Cancel();
            module.Wait();
        }
    }
}
