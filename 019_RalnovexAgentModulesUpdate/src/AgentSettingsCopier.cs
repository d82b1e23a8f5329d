using System;
using System.Configuration;
using System.Globalization;
using Microsoft.Win32;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Common.Messaging.Admin.Credentials;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Copies the agent's name, credentials and gateway address from the configuration of one
    /// version of the agent service to another's. A version's program is its service's image path.
    /// </summary>
    internal sealed class AgentSettingsCopier
    {
        private const string ServicesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";

        public void Copy(Version sourceVersion, Version targetVersion)
        {
            var source = ConfigurationManager.OpenExeConfiguration(GetProgram(sourceVersion));
            var target = ConfigurationManager.OpenExeConfiguration(GetProgram(targetVersion));

            var sourceAgent = (AgentConfigurationSection)source.GetSection(ConfigurationName.AgentConfiguration);
            var targetAgent = (AgentConfigurationSection)target.GetSection(ConfigurationName.AgentConfiguration);
            targetAgent.AgentName = sourceAgent.AgentName;

            var sourceGateway = (GatewayConfigurationSection)source.GetSection(ConfigurationName.GatewayConfiguration);
            var targetGateway = (GatewayConfigurationSection)target.GetSection(ConfigurationName.GatewayConfiguration);
            if (sourceGateway.Credentials != null)
            {
                targetGateway.Credentials = new ProtectedCredentials { EncryptedValue = sourceGateway.Credentials.EncryptedValue };
            }

            targetGateway.HttpSettings.ServerAddress = sourceGateway.HttpSettings.ServerAddress;
            target.Save();
        }

        private static string GetProgram(Version version)
        {
            var serviceName = ServiceInstallation.GetServiceName(version);
            var imagePath = Registry.GetValue(ServicesKey + serviceName, "ImagePath", null) as string;
            if (string.IsNullOrEmpty(imagePath))
            {
                throw new FrameworkException(string.Format(CultureInfo.InvariantCulture, "The agent service {0} is not installed.", serviceName));
            }

            return imagePath.Trim('"');
        }
    }
}
