/*
 * Names of the HTTP headers for the Aerohive API client id, redirect URI and secret.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1;

internal static class Headers
{
	public const string ClientId = "X-AH-API-CLIENT-ID";
	public const string ClientRedirectUri = "X-AH-API-CLIENT-REDIRECT-URI";
	public const string ClientSecret = "X-AH-API-CLIENT-SECRET";
}
