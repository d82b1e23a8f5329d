// Stand-in for the WiFi controllers that the WiFi drivers (012) read (servers that command other
// machines are not rebuilt here): Ubiquiti UniFi, Aruba AirWave, Ruckus SmartZone and Aerohive
// HiveManager, one kind per run. Every call is answered from the file of a data folder that the
// run gives it, named after the path below the URL (DATA/PATH, with ".json" added when the path
// has no extension; read again on every call; 404 when missing), once the caller has signed in:
//   unifi:    POST api/login {username, password} -> cookie unifises; POST api/logout;
//   airwave:  POST LOGIN (form credential_0, credential_1) -> cookie and X-BISCOTTI header;
//   ruckus:   POST wsg/api/public/VERSION/serviceTicket {username, password} -> {serviceTicket};
//             DELETE it to sign out; the other calls carry ?serviceTicket= and their POST body's
//             page and limit select a page of the file's "list" (with hasMore);
//   aerohive: GET thirdpartylogin?client_id&redirect_uri with the user's Basic credentials ->
//             302 to redirect_uri?code=CODE; POST services/acct/thirdparty/accesstoken (form
//             authCode) -> {"data":{USER:{accessToken, expireAt, ownerId 1, vpcUrl: this URL}}};
//             then Authorization: Bearer TOKEN (that token, or the PASSWORD as a static token);
//             ?page= (from 0) and pageSize select a page of the file's "data"
//             (pagination.countInPage 0 past the end).
// Wrong credentials are refused (401), as is any other call without a session.
// Usage: serve --kind unifi|airwave|ruckus|aerohive --url URL --data DIR --user NAME --password SECRET
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Ralnovex.WiFiControllers.StandIn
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

            if (args.FirstOrDefault() != "serve" || !new[] { "kind", "url", "data", "user", "password" }.All(options.ContainsKey))
            {
                Console.Error.WriteLine("Usage: serve --kind unifi|airwave|ruckus|aerohive --url URL --data DIR --user NAME --password SECRET");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("WiFi controller stand-in ({0}) listening on {1} (data: {2})", options["kind"], options["url"], options["data"]);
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
                var basePath = new Uri(options["url"]).AbsolutePath;
                var path = request.Url.AbsolutePath.Substring(Math.Min(basePath.Length, request.Url.AbsolutePath.Length)).Trim('/');
                var body = new StreamReader(request.InputStream).ReadToEnd();
                string answer;
                if (IsLogin(path, request.HttpMethod))
                {
                    answer = Login(body, request, response);
                }
                else if (options["kind"] == "aerohive" && path == "thirdpartylogin")
                {
                    answer = Authorize(request, response);
                }
                else if (options["kind"] == "aerohive" && path == "services/acct/thirdparty/accesstoken")
                {
                    answer = AccessToken(body);
                }
                else if (!HasSession(request))
                {
                    response.StatusCode = 401;
                    answer = "{\"error\":\"Unauthorized\"}";
                }
                else if (path.EndsWith("logout", StringComparison.Ordinal) || request.HttpMethod == "DELETE")
                {
                    sessions.TryRemove(Session(request) ?? string.Empty, out _);
                    answer = "{}";
                }
                else
                {
                    var file = Path.Combine(options["data"], Path.HasExtension(path) ? path : path + ".json");
                    if (path.Contains("..") || !File.Exists(file))
                    {
                        response.StatusCode = 404;
                        answer = "{\"error\":\"Not found\"}";
                    }
                    else
                    {
                        answer = file.EndsWith(".json", StringComparison.Ordinal) ? Page(JToken.Parse(File.ReadAllText(file)), request, body).ToString() : File.ReadAllText(file);
                        response.ContentType = file.EndsWith(".xml", StringComparison.Ordinal) ? "text/xml" : "application/json";
                    }
                }

                Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
                var bytes = Encoding.UTF8.GetBytes(answer);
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

        private static bool IsLogin(string path, string method) =>
            method == "POST" && (options["kind"] == "unifi" && path == "api/login" || options["kind"] == "airwave" && path == "LOGIN" ||
                                 options["kind"] == "ruckus" && path.EndsWith("/serviceTicket", StringComparison.Ordinal));

        /// <summary>
        /// A new session for the right user and password, else 401.
        /// </summary>
        private static string Login(string body, HttpListenerRequest request, HttpListenerResponse response)
        {
            string user, password;
            if (options["kind"] == "airwave")
            {
                var form = HttpUtility.ParseQueryString(body);
                user = form["credential_0"];
                password = form["credential_1"];
            }
            else
            {
                var json = JObject.Parse(body);
                user = (string)json["username"];
                password = (string)json["password"];
            }

            if (user != options["user"] || password != options["password"])
            {
                response.StatusCode = 401;
                return "{\"error\":\"Invalid credentials\"}";
            }

            var session = Guid.NewGuid().ToString("N");
            sessions[session] = true;
            switch (options["kind"])
            {
                case "unifi":
                    response.AppendCookie(new Cookie("unifises", session, "/"));
                    return "{\"meta\":{\"rc\":\"ok\"},\"data\":[]}";
                case "airwave":
                    response.AppendCookie(new Cookie("AMPAuth", session, "/"));
                    response.AddHeader("X-BISCOTTI", session);
                    return string.Empty;
                default:
                    return new JObject { ["serviceTicket"] = session }.ToString();
            }
        }

        /// <summary>
        /// An authorization code for the right user, as a redirect to the application.
        /// </summary>
        private static string Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            var basic = Encoding.UTF8.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "Basic ").Substring(6)));
            if (basic != options["user"] + ":" + options["password"])
            {
                response.StatusCode = 401;
                return string.Empty;
            }

            var code = Guid.NewGuid().ToString("N");
            sessions["code:" + code] = true;
            response.Redirect(request.QueryString["redirect_uri"] + "?code=" + code);
            return string.Empty;
        }

        /// <summary>
        /// An access token for an authorization code this stand-in gave.
        /// </summary>
        private static string AccessToken(string body)
        {
            if (!sessions.TryRemove("code:" + HttpUtility.ParseQueryString(body)["authCode"], out _))
            {
                return new JObject { ["error"] = new JObject { ["code"] = "401", ["message"] = "Invalid authorization code", ["status"] = 401 } }.ToString();
            }

            var token = Guid.NewGuid().ToString("N");
            sessions[token] = true;
            var expireAt = (long)(DateTime.UtcNow.AddDays(1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            return new JObject { ["data"] = new JObject { [options["user"]] = new JObject { ["accessToken"] = token, ["expireAt"] = expireAt, ["refreshToken"] = token, ["ownerId"] = 1, ["vhmId"] = "VHM-1", ["vpcUrl"] = options["url"].TrimEnd('/') } } }.ToString();
        }

        private static bool HasSession(HttpListenerRequest request)
        {
            if (options["kind"] != "aerohive")
            {
                return sessions.ContainsKey(Session(request) ?? string.Empty);
            }

            var bearer = (request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
            return bearer == options["password"].Split(' ')[0] || sessions.ContainsKey(bearer);
        }

        private static string Session(HttpListenerRequest request) =>
            options["kind"] == "ruckus" ? request.QueryString["serviceTicket"] : (request.Cookies["unifises"] ?? request.Cookies["AMPAuth"])?.Value;

        /// <summary>
        /// A page of a SmartZone list or of a HiveManager answer's data; anything else whole.
        /// </summary>
        private static JToken Page(JToken data, HttpListenerRequest request, string body)
        {
            if (options["kind"] == "ruckus" && data["list"] is JArray list)
            {
                var query = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                var limit = (int?)query["limit"] ?? list.Count;
                var page = (int?)query["page"] ?? 1;
                var items = list.Skip((page - 1) * limit).Take(limit).ToList();
                return new JObject { ["totalCount"] = list.Count, ["hasMore"] = list.Count > page * limit, ["firstIndex"] = (page - 1) * limit, ["list"] = new JArray(items) };
            }

            if (options["kind"] == "aerohive" && data["data"] is JArray rows)
            {
                var page = int.Parse(request.QueryString["page"] ?? "0");
                var pageSize = int.Parse(request.QueryString["pageSize"] ?? rows.Count.ToString());
                var items = rows.Skip(page * pageSize).Take(pageSize).ToList();
                return new JObject { ["data"] = new JArray(items), ["pagination"] = new JObject { ["offset"] = page * pageSize, ["countInPage"] = items.Count, ["totalCount"] = rows.Count } };
            }

            return data;
        }
    }
}
