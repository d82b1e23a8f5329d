/*
 * Carries the username and password that LoginAsync serializes into the JSON body posted to login.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    [DebuggerDisplay("Username: {" + nameof(Username) + ",nq}, Password: {" + nameof(Password) + ",nq}")]
    internal sealed class LoginRequest
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
