/*
 * Carries a configuration value in encrypted form through a settable EncryptedValue property.
 */
namespace Ralnovex.Agent.Framework.Configuration {
    public interface IProtectedConfigurationValue {
        string EncryptedValue { get; set; }
    }
}
