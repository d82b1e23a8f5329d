// Stand-in for a Cisco Catalyst SD-WAN vManage's REST API (a server that commands other machines is
// not rebuilt here), for the Cisco Catalyst driver (025). It answers over https (its certificate
// from stubs/gateway-tls.sh for its port) from the JSON files of a data folder that a run gives it:
//   POST /j_security_check (form j_username, j_password): the right user gets a session cookie;
//        any other gets the login page again, as vManage does;
//   GET  /dataservice/client/token: a token for a session; without one, the login page;
//   GET  /logout: ends the session;
//   GET  /dataservice/device: device.json;
//   GET  /dataservice/data/device/state/<Name>[?startId=N]: state-<Name>.json, paged (pageInfo
//        startId, endId, moreEntries) a few rows at a time;
//   GET  /dataservice/device/<a>/<b>?deviceId=ID: <a>-<b>-ID.json (tunnel/statistics,
//        app-route/statistics, system/status, interface).
// A missing file answers {"data":[]}. Each file holds {"data":[...]}, read again on every call, so
// a run can change the counters between polls. Every call is printed.
// Usage: serve --url https://127.0.0.1:8443/ --data DIR --user NAME --password SECRET
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.VManage.StandIn
{
    internal static class Program
    {
        private const int PageSize = 2;
        private const string LoginPage = "<html><body><form method=\"POST\" action=\"j_security_check\"><input name=\"j_username\"/><input name=\"j_password\" type=\"password\"/></form></body></html>";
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
                Console.Error.WriteLine("Usage: serve --url https://127.0.0.1:8443/ --data DIR --user NAME --password SECRET");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("vManage stand-in listening on {0} (data: {1})", options["url"], options["data"]);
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
                var session = request.Cookies["JSESSIONID"]?.Value;
                var signedIn = session != null && sessions.ContainsKey(session);
                var path = request.Url.AbsolutePath;
                string body;
                if (path == "/j_security_check" && request.HttpMethod == "POST")
                {
                    var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                    if (form["j_username"] == options["user"] && form["j_password"] == options["password"])
                    {
                        session = Guid.NewGuid().ToString("N");
                        sessions[session] = true;
                        response.AppendCookie(new Cookie("JSESSIONID", session, "/"));
                        body = string.Empty;
                    }
                    else
                    {
                        body = LoginPage;
                    }
                }
                else if (path == "/logout")
                {
                    if (session != null)
                    {
                        sessions.TryRemove(session, out _);
                    }

                    body = string.Empty;
                }
                else if (!signedIn)
                {
                    body = LoginPage;
                }
                else if (path == "/dataservice/client/token")
                {
                    body = session.ToUpperInvariant();
                }
                else if (path.StartsWith("/dataservice/data/device/state/", StringComparison.Ordinal))
                {
                    body = Page(Read("state-" + path.Substring("/dataservice/data/device/state/".Length)), request.QueryString["startId"]);
                }
                else if (path == "/dataservice/device")
                {
                    body = Read("device").ToString();
                }
                else if (path.StartsWith("/dataservice/device/", StringComparison.Ordinal))
                {
                    body = Read(path.Substring("/dataservice/device/".Length).Replace('/', '-') + "-" + request.QueryString["deviceId"]).ToString();
                }
                else
                {
                    response.StatusCode = 404;
                    body = string.Empty;
                }

                Console.WriteLine("{0} {1} -> {2}{3}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode, signedIn || path == "/j_security_check" ? string.Empty : " (not signed in)");
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = body.StartsWith("{", StringComparison.Ordinal) ? "application/json" : "text/html";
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

        private static JObject Read(string name)
        {
            var file = Path.Combine(options["data"], name + ".json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject { ["data"] = new JArray() };
        }

        /// <summary>
        /// The rows after startId (a row's index), a page at a time.
        /// </summary>
        private static string Page(JObject file, string startId)
        {
            var rows = ((JArray)file["data"]).ToList();
            var start = startId == null ? 0 : int.Parse(startId) + 1;
            var page = rows.Skip(start).Take(PageSize).ToList();
            var end = start + page.Count - 1;
            return new JObject
            {
                ["data"] = new JArray(page),
                ["pageInfo"] = new JObject { ["startId"] = start.ToString(), ["endId"] = end.ToString(), ["moreEntries"] = end + 1 < rows.Count, ["count"] = page.Count },
            }.ToString(Formatting.None);
        }
    }
}
