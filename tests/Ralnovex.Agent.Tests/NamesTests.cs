/*
 * Checks parsing of activation codes, agent names and agent URIs, in both their throwing and their
 * `Try` forms.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Security;
using Xunit;

namespace Ralnovex.Agent.Tests
{
    public class NamesTests
    {
        [Fact]
        public void ActivationCodeNamesTheAgentAndRejectsABadCheckDigit()
        {
            // Gets a real activation code for "ABC234" from the gateway command used in
            // `GatewayDispatcherTests`, working in a folder under this run's root.
            var code = GatewayDispatcherTests.GatewayCommand("register ABC234", Path.Combine(QueueEnvironment.Root, "gateway-names")).Trim();

            // Lowercasing the code checks that parsing ignores case.
            var parsed = ActivationCode.Parse(code.ToLowerInvariant());
            Assert.Equal(new AgentName("ABC234"), parsed.AgentName);
            Assert.True(ActivationCode.TryParse(code, out _));

            var last = code[code.Length - 1];
            // Changes only the last character, and always to something different. For example, a
            // final '7' becomes '0' and a final '0' becomes '1'.
            var badCheck = code.Substring(0, code.Length - 1) + (last == '0' ? '1' : '0');
            // A bad check character is reported as a `CryptographicException`, while a code of the
            // wrong shape is reported as a `FormatException`.
            Assert.Throws<CryptographicException>(() => ActivationCode.Parse(badCheck));
            Assert.False(ActivationCode.TryParse(badCheck, out _));
            Assert.Throws<FormatException>(() => ActivationCode.Parse("ABCD-EFGH"));
        }

        [Fact]
        public void AgentUriCarriesAgentModuleVersionAndAction()
        {
            var uri = AgentUri.Parse("agent://ABC234/Poller/8.2.0.0/Poll");

            Assert.True(uri.IsAgentScheme);
            Assert.Equal("ABC234", uri.HostName.Name, ignoreCase: true);
            Assert.Equal("Poller", uri.ModuleName.Name);
            Assert.Equal(new Version(8, 2, 0, 0), uri.ModuleName.Version);
            Assert.Equal("Poll", uri.Action);
            Assert.Equal(uri, AgentUri.CreateAgentUri(new AgentName("ABC234"), new ModuleName("Poller", new Version(8, 2, 0, 0)), "Poll"));

            Assert.True(AgentUri.Parse("gateway://server1/Poller/8.2.0.0").IsGatewayScheme);
            // A URI without the module, version and action parts does not parse.
            Assert.False(AgentUri.TryParse("agent://ABC234", out _));
            // Five characters are rejected, and so is a name containing a space.
            Assert.False(AgentName.TryParse("ABC23", out _));
            Assert.Throws<FormatException>(() => AgentName.Parse("AB C23"));
        }
    }
}
