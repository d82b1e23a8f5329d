/*
 * Carries the credentials for the login call under the "user" and "passwd" keys; both are
 * read-only and set once by the constructor.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class LoginParam
    {
        public LoginParam(string username, string password) {
            Username = username;
            Password = password;
        }

        [JsonProperty("passwd")]
        public string Password { get; }

        [JsonProperty("user")]
        public string Username { get; }
    }
}
