using System;
using System.Configuration;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Metrics;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1
{
    /// <summary>
    /// The API's addresses: the monitor calls under the data centre (VPC) of an access credential,
    /// for its owner; the authorization calls at the cloud's sign-in service, whose address the
    /// setting AerohiveCloudUri may replace.
    /// </summary>
    internal static class Endpoints
    {
        public static readonly string CloudUri = (ConfigurationManager.AppSettings["AerohiveCloudUri"] ?? "https://cloud.aerohive.com").TrimEnd('/');

        public static Uri GetDevicesUri(AccessCredential credential) => Monitor(credential, "devices");

        public static Uri GetDeviceUri(long id, AccessCredential credential) => Monitor(credential, $"devices/{id}");

        public static Uri GetDeviceMetricsUri(long id, MetricType metricType, AccessCredential credential) =>
            Monitor(credential, $"devices/{id}/metrics").SetQueryParameter("metricType", metricType.ToString());

        public static Uri GetClientsUri(AccessCredential credential) => Monitor(credential, "clients");

        public static Uri GetClientUri(long id, AccessCredential credential) => Monitor(credential, $"clients/{id}");

        public static Uri GetAccessTokenUri() => new Uri($"{CloudUri}/services/acct/thirdparty/accesstoken");

        public static Uri GetAuthorizeUri(OAuth2Credential credential) =>
            new Uri($"{CloudUri}/thirdpartylogin?client_id={Uri.EscapeDataString(credential.ClientId)}&redirect_uri={Uri.EscapeDataString(credential.RedirectUri)}");

        private static Uri Monitor(AccessCredential credential, string path) =>
            new Uri($"{credential.VpcUrl.TrimEnd('/')}/xapi/v1/monitor/{path}?ownerId={credential.OwnerId}");
    }
}
