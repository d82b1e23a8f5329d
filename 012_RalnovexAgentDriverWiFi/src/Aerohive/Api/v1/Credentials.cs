using System;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1
{
    /// <summary>
    /// The application's OAuth2 registration and the user who authorizes it (or, as user "token",
    /// a token with its owner and data centre in the password).
    /// </summary>
    public sealed class OAuth2Credential : IApiCredential
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Password { get; set; }

        public string RedirectUri { get; set; }

        public string User { get; set; }

        /// <summary>
        /// The user's name and password, to authorize the application.
        /// </summary>
        public AuthenticationHeaderValue GetAuthenticationHeader() =>
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{User}:{Password}")));
    }

    /// <summary>
    /// An access token, the owner (customer) it reads and the data centre (VPC) that serves it.
    /// </summary>
    public sealed class AccessCredential : IApiCredential
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("expireAt"), JsonConverter(typeof(Converters.UnixDateTimeConverter))]
        public DateTime ExpireAt { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("ownerId")]
        public long OwnerId { get; set; }

        [JsonProperty("vhmId")]
        public string VhmId { get; set; }

        [JsonProperty("vpcUrl")]
        public string VpcUrl { get; set; }

        public AuthenticationHeaderValue GetAuthenticationHeader() => new AuthenticationHeaderValue("Bearer", AccessToken);
    }
}
