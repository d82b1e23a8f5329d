/*
 * Runs the TechTest module, built through TechTestModuleService's non-public CreateModule, against
 * the snmpd instance that the SnmpDevice fixture provides and that all tests in the class share.
 * Send fills in the port, the SNMP timing and the overall timeout, addresses the request to the
 * Test action from the gateway, and waits for the one reply the router records in routed. It then
 * checks the reply's correlation and that its destination ends with the expected response type's
 * name. Dispose cancels the module's token.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp.Tests;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Agent.Modules.TechTest.Tests
{
    /// <summary>
    /// The module as TechTestModuleService builds it, fed requests from the gateway, with the
    /// replies it routes collected; the device is snmpd.
    /// </summary>
    public sealed class TechTestModuleTests : IClassFixture<SnmpDevice>, IDisposable
    {
        private readonly BlockingCollection<IMessageEnvelope> routed = new BlockingCollection<IMessageEnvelope>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly SnmpDevice device;
        private readonly IAgentModule module;

        public TechTestModuleTests(SnmpDevice device)
        {
            this.device = device;
            var create = typeof(TechTestModuleService).GetMethod("CreateModule", BindingFlags.Instance | BindingFlags.NonPublic);
            module = (IAgentModule)create.Invoke(new TechTestModuleService(), new object[] { stop.Token });
            module.Initialize(new ModuleContext(new ModuleName("TechTest", new Version(8, 2, 0, 0)), new RecordingRouterManager(routed), stop.Token));
        }

        private T Send<T>(SnmpRequest request)
        {
            // A port of 0 means the fixture's port; a request that sets one, such as 161 below,
            // keeps it.
            request.Port = request.Port == 0 ? device.Port : request.Port;
            // A one-second timeout with one retry keeps an unanswered query to a few seconds, well
            // inside the 60 s wait for the reply.
            request.SnmpTimeout = TimeSpan.FromSeconds(1);
            request.SnmpRetries = 1;
            request.Timeout = TimeSpan.FromSeconds(30);
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(request);
            envelope.Header.Source = AgentUri.Parse("gateway://standin/TechTest/8.2.0.0");
            envelope.Header.Destination = AgentUri.Parse("agent://ABC234/TechTest/8.2.0.0/Test");
            var identifier = envelope.Header.Identifier;
            module.Handle(envelope, stop.Token);
            Assert.True(routed.TryTake(out var reply, TimeSpan.FromSeconds(60)), "no reply");
            // The reply must carry the request's identifier as its correlation identifier.
            Assert.Equal(identifier, reply.Header.CorrelationIdentifier);
            Assert.Equal("gateway://standin/TechTest/8.2.0.0/" + typeof(T).Name, reply.Header.Destination.ToString(), ignoreCase: true);
            return MessageEnvelopeFactory.Default.ReadContentAs<T>(reply);
        }

        [Fact]
        public void ATechTestReadsTheDeviceItsInterfacesAddressesAndGateway()
        {
            var response = Send<TechTestResponse>(new TechTestRequest
            {
                TestType = TechTestType.Validation, Address = "127.0.0.1", PreferredSnmpVersion = 2, ReadCommunityString = "public", Requestor = "ops",
                IncludePhysicalInterfaces = true, IncludeVirtualInterfaces = true, IncludeInterfaceAddresses = true, IncludeGatewayAddress = true, MaxInterfaces = 50,
            });

            Assert.Null(response.Error);
            // An IP address literal needs no lookup, so DNS is reported as not used; the name
            // localhost in the next test reports Success instead.
            Assert.Equal(DnsStatus.NotUsed, response.DnsStatus);
            Assert.Equal(2, response.Version);
            Assert.Equal("ops", response.Requestor);
            Assert.Equal("lab-device", response.SystemInformation.Name);
            Assert.Equal(8072, response.SystemInformation.EnterpriseNumberValue);
            // Single fails if the device lists no interface described as lo, or more than one.
            var loopback = response.Interfaces.Single(i => i.Description == "lo");
            Assert.Equal(InterfaceType.SoftwareLoopback, loopback.Type);
            Assert.Contains(loopback.IPAddresses, address => address.Address == "127.0.0.1");
        }

        [Fact]
        public void AWapRequestIsAnsweredForANameAndWithoutAccessPointsForAnUnknownVendor()
        {
            var response = Send<WapResponse>(new WapRequest { Address = "localhost", PreferredSnmpVersion = 2, ReadCommunityString = "public" });
            Assert.Null(response.Error);
            Assert.Equal(DnsStatus.Success, response.DnsStatus);
            // AccessPoints stays null rather than becoming an empty list.
            Assert.Null(response.AccessPoints);
        }

        [Fact]
        public void AWrongCommunityTimesOutAndAnUnknownHostFailsToResolve()
        {
            var silent = Send<TechTestResponse>(new TechTestRequest { TestType = TechTestType.Validation, Address = "127.0.0.1", PreferredSnmpVersion = 2, ReadCommunityString = "wrong" });
            // A wrong community gets no answer, so the request ends in the SNMP timeout error
            // instead of an exception.
            Assert.Equal("SNMP Timeout.", silent.Error);

            // Send keeps the explicit port 161; the name cannot resolve, so DNS fails and the
            // error names the host.
            var unknown = Send<TechTestResponse>(new TechTestRequest { TestType = TechTestType.Validation, Address = "no-such-host.invalid", Port = 161, PreferredSnmpVersion = 2, ReadCommunityString = "public" });
            Assert.Equal(DnsStatus.Fail, unknown.DnsStatus);
            Assert.Contains("no-such-host.invalid", unknown.Error);
        }

        public void Dispose()
        {
            // Cancels the token the module was built and initialized with; the class fixture's
            // device outlives this instance.
            stop.Cancel();
        }
    }
}
