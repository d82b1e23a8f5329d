// Stand-in for the ExtremeCloud IQ cloud API (a server that commands other machines is not rebuilt
// here), for the Extreme driver (026). It answers from the JSON files of a data folder that a run
// gives it, read again on every call:
//   POST /login {username, password}: the right user gets a bearer token, any other 401;
//   POST /logout; POST /account/:switch?id=N: a new token;
//   POST /auth/permissions/:check: permissions.json {"roles":[...]}; GET /auth/apitoken/info:
//        apitoken.json {"role":...};
//   GET  /devices?page=P&limit=L: devices.json {"data":[...]}, a page at a time;
//   GET  /devices/ID/interfaces/wifi: wifi-ID.json [...];
//   GET  /locations/tree: locations.json [...]; GET /account/external: external.json [...].
// Every other call needs the bearer token (else 401). A missing file answers an empty list.
// Usage: serve --url http://127.0.0.1:8445/ --data DIR --user NAME --password SECRET
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ralnovex.ExtremeCloud.StandIn
{
    internal static class Program
    {
        private static readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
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
                Console.Error.WriteLine("Usage: serve --url http://127.0.0.1:8445/ --data DIR --user NAME --password SECRET");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("ExtremeCloud IQ stand-in listening on {0} (data: {1})", options["url"], options["data"]);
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
                var path = request.Url.AbsolutePath;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                var token = request.Headers["Authorization"]?.Replace("Bearer ", string.Empty);
                JToken answer;
                if (path == "/login" && request.HttpMethod == "POST")
                {
                    var login = JObject.Parse(body);
                    answer = (string)login["username"] == options["user"] && (string)login["password"] == options["password"] ? NewToken() : null;
                }
                else if (token == null || !tokens.ContainsKey(token))
                {
                    answer = null;
                }
                else if (path == "/logout")
                {
                    tokens.TryRemove(token, out _);
                    answer = new JObject();
                }
                else if (path == "/account/:switch")
                {
                    // The id query parameter is ignored, and the caller gets a fresh token over
                    // the same data. The ExtremeCloud IQ service instead switches the session to
                    // the external account that the id names.
                    answer = NewToken();
                }
                else if (path == "/auth/permissions/:check")
                {
                    answer = Read("permissions", new JObject { ["roles"] = new JArray() });
                }
                else if (path == "/auth/apitoken/info")
                {
                    answer = Read("apitoken", new JObject());
                }
                else if (path == "/devices")
                {
                    var devices = ((JArray)Read("devices", new JObject { ["data"] = new JArray() })["data"]).ToList();
                    var page = int.Parse(request.QueryString["page"] ?? "1");
                    var limit = int.Parse(request.QueryString["limit"] ?? "100");
                    answer = new JObject
                    {
                        ["page"] = page,
                        ["count"] = Math.Max(0, Math.Min(limit, devices.Count - (page - 1) * limit)),
                        ["total_pages"] = (devices.Count + limit - 1) / limit,
                        ["total_count"] = devices.Count,
                        ["data"] = new JArray(devices.Skip((page - 1) * limit).Take(limit)),
                    };
                }
                else if (path.StartsWith("/devices/", StringComparison.Ordinal) && path.EndsWith("/interfaces/wifi", StringComparison.Ordinal))
                {
                    answer = Read("wifi-" + path.Split('/')[2], new JArray());
                }
                else if (path == "/locations/tree")
                {
                    answer = Read("locations", new JArray());
                }
                else if (path == "/account/external")
                {
                    answer = Read("external", new JArray());
                }
                else
                {
                    response.StatusCode = 404;
                    answer = new JObject();
                }

                if (answer == null)
                {
                    response.StatusCode = 401;
                    answer = new JObject { ["error_message"] = "Unauthorized" };
                }

                Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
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

        private static JObject NewToken()
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            // No expiry is enforced here: despite expires_in of 3600, the token stays valid until
            // logout or restart. The ExtremeCloud IQ service rejects a token once it has expired.
            return new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 };
        }

        private static JToken Read(string name, JToken empty)
        {
            var file = Path.Combine(options["data"], name + ".json");
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : empty;
        }
    }
}
