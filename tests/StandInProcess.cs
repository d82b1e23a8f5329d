using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ralnovex.Tests
{
    /// <summary>
    /// A stand-in program of stubs/ (built beside the tests) run for a test's fixture on a free
    /// loopback port, or a given one, until disposed; for https with a certificate of
    /// stubs/gateway-tls.sh made under the given configuration folder.
    /// </summary>
    public abstract class StandInProcess : IDisposable
    {
        private readonly Process server;

        protected StandInProcess(string program, Func<int, string> arguments, string tlsConfig = null, int port = 0)
        {
            // A port found free can be taken (by another test's connection) before the stand-in
            // binds it, the more while a certificate is made: then the stand-in stops without its
            // "listening" line, and it is tried again (on another port, unless fixed).
            for (var attempt = 1; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                var start = new ProcessStartInfo("mono", $"{Data(program)} {arguments(Port)}")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                if (tlsConfig != null)
                {
                    var script = Path.GetFullPath(Data("../../../../../stubs/gateway-tls.sh"));
                    var tls = new ProcessStartInfo(script, Port.ToString()) { UseShellExecute = false };
                    tls.EnvironmentVariables["XDG_CONFIG_HOME"] = tlsConfig;
                    using (var process = Process.Start(tls))
                    {
                        process.WaitForExit();
                    }

                    start.EnvironmentVariables["XDG_CONFIG_HOME"] = tlsConfig;
                }

                server = Process.Start(start);
                if (server.StandardOutput.ReadLine()?.Contains("listening") == true || attempt == 3)
                {
                    break;
                }

                server.WaitForExit();
                Thread.Sleep(1000);
            }
        }

        public int Port { get; }

        /// <summary>
        /// A file or folder beside the tests.
        /// </summary>
        public static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
