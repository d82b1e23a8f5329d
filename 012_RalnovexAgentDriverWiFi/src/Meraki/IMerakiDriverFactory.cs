/*
 * Builds a Meraki driver from an API key plus two optional settings.
 */
namespace Ralnovex.Agent.Driver.WiFi.Meraki
{
    public interface IMerakiDriverFactory
    {
        IMerakiDriver Create(string apiKey, string organizationId = null, bool ignoreCertificateErrors = false);
    }
}
