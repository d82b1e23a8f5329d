/*
 * Builds the exec call on "/sys/login/user" without a session and puts the credentials under
 * "data" in the params.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":1,"jsonrpc":"2.0","method":"exec","params":[{"data":{"passwd":"<password>","user":"<username>"},"url":"/sys/login/user","verbose":1}]}
    /// 
    /// https://fndn.fortinet.net/index.php?/topic/156389-solution-give-admin-users-to-use-this-api/
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class LoginRequest : Request {
        public LoginRequest(string username, string password) : base(ApiMethod.Exec, "/sys/login/user") {
            Params.Add("data", new LoginParam(username, password));
        }

        /// <summary>
        /// Id and Verbose are fixed at 1 and serialize as "id" and "verbose" under the camel-case
        /// naming strategy.
        /// </summary>
        public int Id => 1;
        public int Verbose => 1;
    }
}
