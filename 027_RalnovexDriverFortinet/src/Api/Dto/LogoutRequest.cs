/*
 * Builds the exec call on "/sys/logout" with the current session and a fixed id of 1, serialized
 * as "id".
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":1,"jsonrpc":"2.0","method":"exec","params":[{"url":"/sys/logout"}],"session":"<session>"}
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class LogoutRequest : Request
    {
        public LogoutRequest(string session) : base(ApiMethod.Exec, "/sys/logout", session) {
        }

        public int Id => 1;
    }
}
