// Stand-in for FortiManager's JSON-RPC API (a server that commands other machines is not rebuilt
// here), for the Fortinet driver (027). POST /jsonrpc {"method", "params":[{"url", "data"}],
// "session"} is answered {"id" (1 when the call has none), "result":[{"status":{"code","message"}, "url", "data"}]} from the
// JSON files of a data folder that a run gives it, read again on every call:
//   exec /sys/login/user {user, passwd}: the right user gets a session (else code -11);
//   exec /sys/logout: ends the session;
//   get URL: data is DATA/URL.json (e.g. dvmdb/adom/root/device.json), else code -6;
//   exec /sys/proxy/json {action, resource, target:["/adom/A/device/D", ...]}: for each target,
//        {"status", "target": D, "response": DATA/proxy/D/RESOURCE.json} (the resource's path
//        without its query; a missing file gives that target code -6).
// Every call but the login needs a live session (else code -11).
// Usage: serve --url https://127.0.0.1:8447/ --data DIR --user NAME --password SECRET
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ralnovex.FortiManager.StandIn
{
    internal static class Program
    {
        private static readonly ConcurrentDictionary<string, bool> sessions = new ConcurrentDictionary<string, bool>();
        private static Dictionary<string, string> options;

        private static int Main(string[] args)
        {
            options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    options[args[i].Substring(2)] = args[++i];
                }
            }

            if (args.FirstOrDefault() != "serve" || !new[] { "url", "data", "user", "password" }.All(options.ContainsKey))
            {
                Console.Error.WriteLine("Usage: serve --url https://127.0.0.1:8447/ --data DIR --user NAME --password SECRET");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("FortiManager stand-in listening on {0} (data: {1})", options["url"], options["data"]);
            while (true)
            {
                var context = listener.GetContext();
                System.Threading.Tasks.Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var call = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var method = (string)call["method"];
                var param = (JObject)call["params"][0];
                var url = ((string)param["url"]).Trim('/');
                var result = new JObject { ["url"] = param["url"] };
                var answer = new JObject { ["id"] = call["id"]?.Type == JTokenType.Integer ? call["id"] : 1, ["result"] = new JArray(result) };
                if (method == "exec" && url == "sys/login/user")
                {
                    var login = param["data"];
                    if ((string)login["user"] == options["user"] && (string)login["passwd"] == options["password"])
                    {
                        var session = Guid.NewGuid().ToString("N");
                        sessions[session] = true;
                        answer["session"] = session;
                        result["status"] = Status(0, "OK");
                    }
                    else
                    {
                        result["status"] = Status(-11, "No permission for the resource");
                    }
                }
                else if (call["session"] == null || !sessions.ContainsKey((string)call["session"]))
                {
                    result["status"] = Status(-11, "No permission for the resource");
                }
                else if (method == "exec" && url == "sys/logout")
                {
                    sessions.TryRemove((string)call["session"], out _);
                    result["status"] = Status(0, "OK");
                }
                else if (method == "exec" && url == "sys/proxy/json")
                {
                    var proxy = param["data"];
                    var resource = ((string)proxy["resource"]).Split('?')[0].Trim('/');
                    result["status"] = Status(0, "OK");
                    result["data"] = new JArray(proxy["target"].Select(target =>
                    {
                        var device = ((string)target).Split('/').Last();
                        var data = Read(Path.Combine("proxy", device, resource));
                        return new JObject
                        {
                            ["status"] = data == null ? Status(-6, "Invalid url") : Status(0, "OK"),
                            ["target"] = device,
                            ["response"] = data,
                        };
                    }));
                }
                else
                {
                    var data = Read(url);
                    result["status"] = data == null ? Status(-6, "Invalid url") : Status(0, "OK");
                    result["data"] = data;
                }

                Console.WriteLine("{0} {1} -> {2}", method, param["url"], result["status"]["code"]);
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0} failed: {1}", request.Url, ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static JObject Status(int code, string message) => new JObject { ["code"] = code, ["message"] = message };

        private static JToken Read(string name)
        {
            var file = Path.Combine(options["data"], name + ".json");
            return !name.Contains("..") && File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
        }
    }
}
