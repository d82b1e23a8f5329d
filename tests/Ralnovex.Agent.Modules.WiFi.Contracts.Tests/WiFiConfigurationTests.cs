using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Xunit;

namespace Ralnovex.Agent.Modules.WiFi.Contracts.Tests
{
    public sealed class WiFiConfigurationTests
    {
        private static WiFiController Controller(string password) => new WiFiController
        {
            ControllerId = 7, ControllerName = "Lab UniFi", ControllerType = ControllerType.Ubiquiti, PollInterval = TimeSpan.FromMinutes(5),
            ConnectionDetails = new UbiquitiConnectionDetails { Username = "admin", Password = password, Address = "127.0.0.1", Port = 8443, SiteName = "default" },
            AccessPoints = new List<WirelessAccessPoint> { new WirelessAccessPoint { Id = 21, ControllerId = 7, Name = "ap-1", MacAddress = "00:11:22:33:44:55", Ssids = new List<string> { "lab" } } },
        };

        /// <summary>
        /// A configuration that comes again through the agent's transport (the data contract, with
        /// its connection details as an object) equals the one before, so the module keeps its
        /// controller; a changed password or access point does not.
        /// </summary>
        [Fact]
        public void AControllerSentAgainEqualsItselfAndAChangedOneDoesNot()
        {
            var serializer = new DataContractSerializer(typeof(WiFiConfiguration));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new WiFiConfiguration { WiFiControllers = new List<WiFiController> { Controller("secret") } });
            stream.Position = 0;
            var received = ((WiFiConfiguration)serializer.ReadObject(stream)).WiFiControllers[0];

            Assert.IsType<UbiquitiConnectionDetails>(received.ConnectionDetails);
            Assert.Equal(Controller("secret"), received);
            Assert.NotEqual(Controller("other"), received);
            var renamed = Controller("secret");
            renamed.AccessPoints[0].Name = "ap-renamed";
            Assert.NotEqual(renamed, received);
        }
    }
}
