// Stand-in for the Meraki Dashboard API v1 (a cloud service that commands other machines is not
// rebuilt here), for the Meraki client (029) and the drivers over it. It answers every GET from
// the JSON file of a data folder that a run gives it, named after the path below the URL:
//   GET /organizations/O1/devices -> DATA/organizations/O1/devices.json (read again on every call).
// A missing file answers 404 {"errors":["Not found"]}, as the Dashboard does for an organisation or
// network that does not exist. Every call needs the header X-Cisco-Meraki-API-Key with the key
// given (else 401 {"errors":["Invalid API key"]}). Paging, perPage items at a time (the query's, or
// --per-page): a JSON array is cut into pages, a {"items":[...],"meta":...} object too, with
// meta.counts.items {total, remaining}; a page before the last carries a Link header
// <URL?...&startingAfter=N>; rel=next. Other query parameters are accepted and not applied.
// Usage: serve --url http://127.0.0.1:8446/api/v1/ --data DIR --key KEY [--per-page N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ralnovex.MerakiDashboard.StandIn
{
    internal static class Program
    {
        private static Dictionary<string, string> options;

        private static int Main(string[] args)
        {
            options = new Dictionary<string, string> { ["per-page"] = "1000" };
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i].StartsWith("--", StringComparison.Ordinal))
                {
                    options[args[i].Substring(2)] = args[++i];
                }
            }

            if (args.FirstOrDefault() != "serve" || !new[] { "url", "data", "key" }.All(options.ContainsKey))
            {
                Console.Error.WriteLine("Usage: serve --url http://127.0.0.1:8446/api/v1/ --data DIR --key KEY [--per-page N]");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("Meraki Dashboard stand-in listening on {0} (data: {1})", options["url"], options["data"]);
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
                var file = Path.Combine(options["data"], path + ".json");
                JToken answer;
                if (request.Headers["X-Cisco-Meraki-API-Key"] != options["key"])
                {
                    response.StatusCode = 401;
                    answer = new JObject { ["errors"] = new JArray("Invalid API key") };
                }
                else if (request.HttpMethod != "GET" || path.Contains("..") || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    answer = new JObject { ["errors"] = new JArray("Not found") };
                }
                else
                {
                    answer = Page(JToken.Parse(File.ReadAllText(file)), request, response);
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

        /// <summary>
        /// The page of a list (or of an object's items) that startingAfter and perPage select,
        /// with the Link to the next one.
        /// </summary>
        private static JToken Page(JToken data, HttpListenerRequest request, HttpListenerResponse response)
        {
            var items = data as JArray ?? data["items"] as JArray;
            if (items == null)
            {
                return data;
            }

            var start = int.Parse(request.QueryString["startingAfter"] ?? "0");
            var perPage = int.Parse(request.QueryString["perPage"] ?? options["per-page"]);
            var page = new JArray(items.Skip(start).Take(perPage));
            var remaining = Math.Max(0, items.Count - start - perPage);
            if (remaining > 0)
            {
                var query = request.QueryString.AllKeys.Where(key => key != null && key != "startingAfter")
                    .SelectMany(key => request.QueryString.GetValues(key).Select(value => $"{key}={Uri.EscapeDataString(value)}"))
                    .Concat(new[] { $"startingAfter={start + perPage}" });
                response.AddHeader("Link", $"<{request.Url.GetLeftPart(UriPartial.Path)}?{string.Join("&", query)}>; rel=next");
            }

            if (data is JArray)
            {
                return page;
            }

            var container = (JObject)data.DeepClone();
            container["items"] = page;
            container["meta"] = new JObject { ["counts"] = new JObject { ["items"] = new JObject { ["total"] = items.Count, ["remaining"] = remaining } } };
            return container;
        }
    }
}
