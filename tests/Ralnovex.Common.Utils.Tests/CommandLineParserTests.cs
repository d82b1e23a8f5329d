/*
 * Tests CommandLineParser against SampleCommandLine, which has an optional activation code, a
 * required name and the inherited LaunchDebugger switch. ToCommandLineArgs and Parse must agree on
 * the switch syntax, omitted options must get defaults, and malformed or incomplete arguments must
 * be rejected.
 */
using System.Configuration;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Parser;
using Xunit;

namespace Ralnovex.Common.Utils.Tests
{
    public class CommandLineParserTests
    {
        public sealed class SampleCommandLine : CommandLine
        {
            [ConfigurationProperty("activationCode")]
            public string ActivationCode
            {
                get => (string)this["activationCode"];
                set => this["activationCode"] = value;
            }

            [ConfigurationProperty("name", IsRequired = true)]
            public string Name
            {
                get => (string)this["name"];
                set => this["name"] = value;
            }
        }

        [Fact]
        public void ParseReadsWhatToCommandLineArgsWrites()
        {
            // The C# literal is AB CD\1, with a space and a backslash, so the written value needs
            // quotes while the backslash is kept as is.
            var written = new SampleCommandLine { ActivationCode = "AB CD\\1", Name = "agent", LaunchDebugger = true };

            var args = written.ToCommandLineArgs();
            // A leading program name is accepted before the switches, but a bare value later on is
            // not, as the next test shows.
            var read = CommandLineParser.Parse<SampleCommandLine>(new[] { "service.exe", "/activationCode", "AB CD\\1", "/debugger+", "/name", "agent" });

            // Values follow their switch as a separate argument, and a true boolean is written as
            // the single token /debugger+.
            Assert.Equal(new[] { "/activationCode", "\"AB CD\\1\"", "/debugger+", "/name", "agent" }, args);
            Assert.Equal("AB CD\\1", read.ActivationCode);
            Assert.Equal("agent", read.Name);
            Assert.True(read.LaunchDebugger);
        }

        [Fact]
        public void ParseFillsDefaultsAndRejectsBadSwitches()
        {
            var defaults = CommandLineParser.Parse<SampleCommandLine>(new[] { "/name", "agent" });
            Assert.False(defaults.LaunchDebugger);
            Assert.True(string.IsNullOrEmpty(defaults.ActivationCode));

            // Each call breaks a different rule: a value with no switch, a non-boolean value after
            // /debugger, and a switch with no value.
            Assert.Throws<ConfigurationErrorsException>(() => CommandLineParser.Parse<SampleCommandLine>(new[] { "/name", "agent", "stray" }));
            Assert.Throws<ConfigurationErrorsException>(() => CommandLineParser.Parse<SampleCommandLine>(new[] { "/name", "agent", "/debugger", "maybe" }));
            Assert.Throws<ConfigurationErrorsException>(() => CommandLineParser.Parse<SampleCommandLine>(new[] { "/name", "agent", "/activationCode" }));
            // When the required name is missing, TryParse returns false rather than throwing.
            Assert.False(CommandLineParser.TryParse<SampleCommandLine>(new[] { "/debugger+" }, out _));
        }
    }
}
