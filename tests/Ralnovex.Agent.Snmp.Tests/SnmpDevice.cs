/*
 * Starts a private snmpd on a free loopback UDP port for one test class and blocks until the agent
 * answers a version 2 get. The class's tests read `Port` to reach the agent. Dispose kills the
 * agent and deletes its temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp.Tests
{
    /// <summary>
    /// snmpd for this test run.
    /// </summary>
    public sealed class SnmpDevice : IDisposable
    {
        private readonly Process snmpd;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));

        public SnmpDevice()
        {
            // Binding to port 0 makes the system pick a free port. The probe socket is closed when
            // this block ends, so snmpd can bind that port next.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            Directory.CreateDirectory(folder);
            // `-f` keeps snmpd in the foreground, so the started process is the agent itself and
            // `Kill` stops it. `-C` skips the default config files, so only the snmpd.conf beside
            // the test binaries applies. The log and pid files go into the private folder.
            var start = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -Lf {folder}/log -C -c {Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "snmpd.conf")} -p {folder}/pid udp:127.0.0.1:{Port}") { UseShellExecute = false };
            // Points snmpd's persistent state at the private folder, so it is deleted along with
            // the folder on Dispose.
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = folder;
            snmpd = Process.Start(start);
            var ready = new Manager();
            var context = new RequestContext(new Binding(2, new IPEndPoint(IPAddress.Loopback, Port), new Security(new NetworkCredential("public", "")), AccessMode.ReadOnly), new RetryPolicy(0, TimeSpan.FromMilliseconds(200)));
            // Polls until the agent answers. Attempts with `tries` from 0 to 49 swallow a timeout
            // and go round again. On the 51st attempt the timeout propagates, and the fixture
            // fails to construct.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    ready.GetAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0")) }, context, CancellationToken.None).GetAwaiter().GetResult();
                    return;
                }
                catch (TimeoutException) when (tries < 50)
                {
                }
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            snmpd.Kill();
            snmpd.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
