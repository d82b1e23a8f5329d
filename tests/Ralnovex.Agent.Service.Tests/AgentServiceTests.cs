/*
 * Starts the agent service program in a child process and checks, from its output and its saved
 * configuration, how activation is handled. The constructor copies the test's output folder into a
 * private program folder, restores the shipped configuration, creates the queue folder and writes
 * a registry value through a one-line script. Each child runs through Run, which points the
 * registry and queue roots into the private folder, so tests do not share state. Dispose deletes
 * that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Ralnovex.Agent.Service.Tests
{
    /// <summary>
    /// Runs the agent service program as a user would, from a copy of its folder with a registry
    /// and queue folder of its own.
    /// </summary>
    public class AgentServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralnovex-agent-" + Guid.NewGuid().ToString("N"));

        public AgentServiceTests()
        {
            var program = Path.Combine(folder, "program");
            Directory.CreateDirectory(program);
            // Each file of the test's base directory is copied, and that is where the agent and
            // gateway programs run below come from.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            }

            // The configuration the program ships with, not one that an earlier run saved into.
            File.Copy(Path.Combine(program, "AgentService.App.config"), ConfigFile, true);
            Directory.CreateDirectory(Path.Combine(folder, "msmq", "hl-agent"));
            // Run gives the script the same registry path as the agent, so the value lands in this
            // test's registry; the empty stop text makes it wait for the script to exit.
            Run("csharp", "-e 'Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MSMQ\\Parameters\", \"CurrentBuild\", \"6.3.9600\");'", "", TimeSpan.FromSeconds(60));
        }

        private string ConfigFile => Path.Combine(folder, "program", "Ralnovex.Agent.Service.exe.config");

        [Fact]
        public void ActivationIsStoredAndTheNextStartUsesIt()
        {
            // The register command prints the activation code for agent ABC234, and its trimmed
            // output is taken as the whole code.
            var code = Run("mono", "Ralnovex.Gateway.StandIn.exe register ABC234 --data " + Path.Combine(folder, "gateway"), "", TimeSpan.FromSeconds(60)).Trim();

            // Once started, the agent is expected to have written its name, encrypted credentials
            // and server address into its configuration file.
            var activated = RunAgent("/activationCode " + code);
            Assert.Contains("Started Agent service.", activated);
            var config = XDocument.Load(ConfigFile).Root;
            Assert.Equal("ABC234", (string)config.Element("AgentConfiguration").Attribute("agentName"));
            Assert.False(string.IsNullOrEmpty((string)config.Element("GatewayConfiguration").Element("credentials").Attribute("encryptedValue")));
            Assert.Equal("http://127.0.0.1:8780/", (string)config.Element("GatewayConfiguration").Element("http").Attribute("serverAddress"));

            var restarted = RunAgent("");
            Assert.Contains("Started Agent service.", restarted);
            Assert.DoesNotContain("activation code has not been set", restarted);
        }

        [Fact]
        public void StartWithoutCredentialsOrWithAMalformedCodeIsRefused()
        {
            var unactivated = RunAgent("");
            Assert.Contains("The activation code has not been set", unactivated);
            Assert.DoesNotContain("Started Agent service.", unactivated);

            var malformed = RunAgent("/activationCode ABCD-1234");
            Assert.Contains("is not in the format", malformed);
            // A refused code leaves no credentials element in the configuration.
            Assert.Null(XDocument.Load(ConfigFile).Root.Element("GatewayConfiguration").Element("credentials"));
        }

        /// <summary>
        /// Runs the agent until it has started or failed, then stops it; returns what it printed.
        /// </summary>
        private string RunAgent(string arguments)
        {
            // Output stops being watched once the start message appears; otherwise the run lasts
            // until the program exits or sixty seconds pass.
            return Run("mono", "Ralnovex.Agent.Service.exe " + arguments, "Started Agent service.", TimeSpan.FromSeconds(60));
        }

        private string Run(string program, string arguments, string stopWhen, TimeSpan timeout)
        {
            // exec makes bash become the program, so Kill stops the program itself; double quotes
            // in the arguments are escaped so they survive inside the quoted command.
            var start = new ProcessStartInfo("bash", "-c \"exec " + program + " " + arguments.Replace("\"", "\\\"") + "\"")
            {
                WorkingDirectory = Path.Combine(folder, "program"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
            start.EnvironmentVariables["MSMQ_ROOT"] = Path.Combine(folder, "msmq");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var output = new StringBuilder();
            using (var process = new Process { StartInfo = start })
            {
                DataReceivedEventHandler collect = (sender, e) =>
                {
                    lock (output)
                    {
                        output.AppendLine(e.Data);
                    }
                };
                process.OutputDataReceived += collect;
                process.ErrorDataReceived += collect;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                var deadline = DateTime.UtcNow + timeout;
                // Polls every 200 ms until the process exits, the timeout passes or the stop text
                // appears; with an empty stop text, only exit or timeout ends the loop.
                while (!process.WaitForExit(200) && DateTime.UtcNow < deadline)
                {
                    lock (output)
                    {
                        if (stopWhen.Length > 0 && output.ToString().Contains(stopWhen))
                        {
                            break;
                        }
                    }
                }

                if (!process.HasExited)
                {
                    // A process that is still running, whether it printed the stop text or timed
                    // out, is killed.
                    process.Kill();
                }

                // Waiting without a timeout also waits for the output to be read.
                process.WaitForExit();

                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
