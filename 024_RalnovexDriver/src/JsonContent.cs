/*
 * HTTP string content sent as UTF-8 with type application/json; a string argument is sent
 * unchanged, any other object is serialized with Json.NET first.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Ralnovex.Driver
{
    public class JsonContent : StringContent
    {
        public JsonContent(string content) : base(content, Encoding.UTF8, "application/json")
        {
        }

        public JsonContent(object content) : base(Serialize(content), Encoding.UTF8, "application/json")
        {
        }

        public static string Serialize(object content, Formatting format = Formatting.None)
        {
            return JsonConvert.SerializeObject(content, format);
        }
    }
}
