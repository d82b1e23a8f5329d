/*
 * Declares async reading of an HTTP response into type T, with an optional callback that receives
 * a JObject.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization
{
    public interface ISerializer
    {
        Task<T> DeserializeAsync<T>(HttpResponseMessage response, Action<JObject> transformer = null);
    }
}
