using System.Configuration;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// The agent service's start arguments: /activationCode sets a new activation code.
    /// </summary>
    public sealed class AgentServiceCommandLine : CommandLine
    {
        private const string KeyActivationCode = "activationCode";

        [ConfigurationProperty(KeyActivationCode)]
        public string ActivationCode
        {
            get { return (string)this[KeyActivationCode]; }
            set { this[KeyActivationCode] = value; }
        }

        public bool HasActivationCode => !string.IsNullOrWhiteSpace(ActivationCode);
    }
}
