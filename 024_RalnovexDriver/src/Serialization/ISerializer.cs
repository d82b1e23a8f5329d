using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Serialization
{
    /// <summary>
    /// Interface for reading responses from the server.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Reads the response body into T; the optional transformer gets the parsed JSON container
        /// first, so it can reshape the JSON before the final conversion.
        /// </summary>
        Task<T> DeserializeAsync<T>(
            HttpResponseMessage response,
            Action<JContainer> transformer = null);
    }
}
