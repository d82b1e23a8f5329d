/*
 * Adds a Session property to the generic response; FortinetApi.LoginAsync stores its value, and
 * later requests carry it until logout.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    /// <summary>
    /// {"id":1,"result":[{"data":{"session":"<session>","user":"<username>","user_role_url":"","user_url":""},"status":{"code":0,"message":"OK"}}]}
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class LoginResponse : Response<object> {
        public string Session { get; set; }
    }
}
