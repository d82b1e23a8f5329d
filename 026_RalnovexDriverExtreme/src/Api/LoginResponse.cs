/*
 * Maps the token reply to login and account switching; HandleLoginResponse accepts it only when
 * TokenType is Bearer and reads ExpiresIn as seconds.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    [DebuggerDisplay("ExpiresIn: {" + nameof(ExpiresIn) + "}, TokenType: {" + nameof(TokenType) + ",nq}")]
    internal sealed class LoginResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }
    }
}
