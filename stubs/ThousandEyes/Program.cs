// Stand-in for the ThousandEyes API v6 (a cloud service that commands other machines is not
// rebuilt here), for the ThousandEyes driver (030). It answers every GET from the JSON file of a
// data folder that a run gives it, named as the path below the URL (status.json, agents.json,
// tests.json, tests/ID.json, net/metrics/ID.json, web/http-server/ID.json, ...), read again on
// every call; a missing file answers 404. Every call needs "Authorization: Bearer TOKEN" with the
// token given (else 401). A file with "pages" is paged, --per-page items at a time, by its first
// list (at the top, else one level down, e.g. net.metrics): ?page=N selects the page, and
// pages.next links to the following one. Other query parameters (aid, from, to, window) are
// accepted and not applied.
// Usage: serve --url http://127.0.0.1:8448/v6/ --data DIR --token TOKEN [--per-page N]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ralnovex.ThousandEyes.StandIn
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

            if (args.FirstOrDefault() != "serve" || !new[] { "url", "data", "token" }.All(options.ContainsKey))
            {
                Console.Error.WriteLine("Usage: serve --url http://127.0.0.1:8448/v6/ --data DIR --token TOKEN [--per-page N]");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(options["url"]);
            listener.Start();
            Console.WriteLine("ThousandEyes stand-in listening on {0} (data: {1})", options["url"], options["data"]);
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
                var file = Path.Combine(options["data"], path);
                JToken answer;
                if (request.Headers["Authorization"] != "Bearer " + options["token"])
                {
                    response.StatusCode = 401;
                    answer = new JObject { ["errorMessage"] = "Unauthorized" };
                }
                else if (request.HttpMethod != "GET" || path.Contains("..") || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    answer = new JObject { ["errorMessage"] = "Not found" };
                }
                else
                {
                    answer = Page(JToken.Parse(File.ReadAllText(file)), request);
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
        /// The page that ?page= selects of a paged file's first list, with the link to the next.
        /// </summary>
        private static JToken Page(JToken data, HttpListenerRequest request)
        {
            var paged = data as JObject;
            var list = paged?["pages"] == null ? null :
                paged.Properties().Select(property => property.Value).OfType<JArray>().FirstOrDefault() ??
                paged.Properties().Select(property => property.Value).OfType<JObject>().SelectMany(inner => inner.Properties()).Select(property => property.Value).OfType<JArray>().FirstOrDefault();
            if (list == null)
            {
                return data;
            }

            var page = int.Parse(request.QueryString["page"] ?? "1");
            var perPage = int.Parse(options["per-page"]);
            var items = list.Skip((page - 1) * perPage).Take(perPage).ToList();
            var more = list.Count > page * perPage;
            list.ReplaceAll(items);
            paged["pages"] = new JObject { ["current"] = page };
            if (more)
            {
                var query = request.QueryString.AllKeys.Where(key => key != null && key != "page")
                    .Select(key => $"{key}={Uri.EscapeDataString(request.QueryString[key])}")
                    .Concat(new[] { $"page={page + 1}" });
                paged["pages"]["next"] = $"{request.Url.GetLeftPart(UriPartial.Path)}?{string.Join("&", query)}";
            }

            return paged;
        }
    }
}
