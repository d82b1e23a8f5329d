// Stand-in for pollercli.exe, the SNMP poller program that the Poller module (003) starts and that
// is not part of this tree (a host program is not rebuilt here). It polls nothing: it reads the
// poller.ini the module wrote into --root-data-path, holds one agent task, answers the module's
// task commands on TCP 127.0.0.1:87 the way PollerTcpClient speaks them (a 4-byte little-endian
// length, the ASCII command, one JSON line back), posts its log messages to the agent's relay named
// by the ini's "server" setting, and runs until it is killed or, where named mutexes are shared
// between processes, until the module releases the --mutex-name mutex.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Ralnovex.PollerCli.StandIn
{
    internal static class Program
    {
        private const int CommandPort = 87;
        private static readonly HttpClient http = new HttpClient();
        private static Dictionary<string, string> options;
        private static string name;

        private static int Main(string[] args)
        {
            var arguments = args.Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
            if (!arguments.TryGetValue("--root-data-path", out var dataPath))
            {
                Console.Error.WriteLine("Usage: pollercli --root-data-path=DIR [--mutex-name=NAME]");
                return 2;
            }

            dataPath = FindFolder("/", dataPath) ?? dataPath;
            name = Path.GetFileName(dataPath.TrimEnd('/', '\\'));
            options = File.ReadAllLines(Path.Combine(dataPath, "poller.ini"))
                .Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2)
                .GroupBy(pair => pair[0], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last()[1], StringComparer.OrdinalIgnoreCase);
            Console.WriteLine("Poller {0} started with {1} settings", name, options.Count);

            if (arguments.TryGetValue("--mutex-name", out var mutexName) && Mutex.TryOpenExisting(mutexName, out var signal))
            {
                new Thread(() => WaitForSignal(signal)) { IsBackground = true }.Start();
            }

            var listener = new TcpListener(IPAddress.Loopback, CommandPort);
            listener.Start();
            PostLog("infoMessages", $"Poller {name} started with {options.Count} settings; server {Option("server")}, hlserver {Option("hlserver")}");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    try
                    {
                        var command = ReadCommand(stream);
                        var reply = Answer(command.Split(','));
                        var line = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(reply) + "\n");
                        stream.Write(line, 0, line.Length);
                        PostLog("debugMessages", $"Command {command} answered");
                    }
                    catch (IOException ex)
                    {
                        PostLog("warnMessages", $"Command connection failed: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Mono starts a program with its arguments parsed like a shell's, so the backslashes of
        /// the module's Windows-style data path arrive removed: this finds the folder under
        /// parent whose path, separators left out, is the one given.
        /// </summary>
        private static string FindFolder(string parent, string rest)
        {
            rest = rest.TrimStart('/');
            if (rest.Length == 0)
            {
                return parent;
            }

            return Directory.GetDirectories(parent).Select(Path.GetFileName)
                .Where(folder => rest.StartsWith(folder, StringComparison.Ordinal))
                .Select(folder => FindFolder(Path.Combine(parent, folder), rest.Substring(folder.Length)))
                .FirstOrDefault(found => found != null);
        }

        private static void WaitForSignal(Mutex signal)
        {
            try
            {
                signal.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }

            Console.WriteLine("Poller {0} signalled to stop", name);
            Environment.Exit(0);
        }

        private static string ReadCommand(Stream stream)
        {
            var length = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
            return Encoding.ASCII.GetString(ReadExactly(stream, length));
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }

                read += n;
            }

            return buffer;
        }

        private static object Answer(string[] command)
        {
            var hasTask = command.Length > 1 && command[1] == "1";
            switch (command[0])
            {
                case "GetList":
                    return new { ErrorMessage = "", List = new[] { new { Id = 1, PollerTaskType = 2, Name = name, Status = "Running", IsSick = false, IsAgent = true, WatchId = 0 } } };
                case "GetDetails" when hasTask:
                    return new { ErrorMessage = "", Id = 1, Details = string.Join("\r\n", options.Select(o => o.Key + "=" + o.Value)) };
                case "Revalidate" when hasTask:
                    return new { ErrorMessage = "", Details = $"Task 1 ({name}) revalidated" };
                case "RevalidateWatch" when command.Length > 1:
                    return new { ErrorMessage = $"No watch {command[1]}", Details = "" };
                case "SetOption" when command.Length > 2:
                    var previous = Option(command[1]);
                    options[command[1]] = command[2];
                    return new { ErrorMessage = "", PreviousValue = previous };
                case "GetDetails":
                case "Revalidate":
                    return new { ErrorMessage = $"No task {command.ElementAtOrDefault(1)}" };
                default:
                    return new { ErrorMessage = $"Unknown command {command[0]}" };
            }
        }

        private static string Option(string key) => options.TryGetValue(key, out var value) ? value : "";

        private static void PostLog(string level, string message)
        {
            var body = JsonConvert.SerializeObject(new Dictionary<string, string[]> { [level] = new[] { message } });
            try
            {
                http.PostAsync($"http://{Option("server")}/bin/api/gateway/poller/logmessages", new StringContent(body, Encoding.UTF8, "application/json")).Wait();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Log post failed: {0}", ex.GetBaseException().Message);
            }
        }
    }
}
