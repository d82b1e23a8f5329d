/*
 * Reads the agent name and the instance name from a fixed HKEY_LOCAL_MACHINE key through
 * Registry.GetValue. When a value is absent it falls back to the default agent name constant or to
 * the local machine name. Failures in the instance-name lookup are logged to the file logger as
 * warnings.
 */
using Ralnovex.Log4Net.HttpLogAppender.FileLogging;
using log4net.Core;
using Microsoft.Win32;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    public class AgentRegistryReader : IAgentRegistryReader
    {
        public const string AgentRegSubNamePath = @"SOFTWARE\belvoLio\Ralnovex\Agent\Services\Agent";
        public const string RegistryKeyPath = @"HKEY_LOCAL_MACHINE\" + AgentRegSubNamePath;
        public const string AgentNameString = "Name";
        public const string ServerNameString = "Instance";

        private const string DefaultAgentName = "XXXXXX";

        public struct AgentRegistryData
        {
            public string AgentName { get; set; }
            public string RalnovexInstanceName { get; set; }
        }

        private readonly string defaultMachineName;
        private readonly IFileLogger fileLogger;

        public AgentRegistryReader(IFileLogger fLogger)
        {
            fileLogger = fLogger ?? throw new System.ArgumentNullException(nameof(fLogger));
            // The machine name is captured once, so the instance-name fallback stays the same for
            // the life of this reader.
            defaultMachineName = System.Environment.MachineName;
        }

        public AgentRegistryData GetAgentRegistryInfo()
        {
            var returnItem = new AgentRegistryData
            {
                AgentName = GetAgentIdName(),
                RalnovexInstanceName = GetServerInstanceName()
            };
            return returnItem;
        }

        /// <summary>
        /// Returns the registry string when one is present. A missing key gives null, and an
        /// exception is caught and logged; both cases end with the machine name captured in the
        /// constructor.
        /// </summary>
        private string GetServerInstanceName()
        {
            string instanceName = defaultMachineName;
            try
            {
                object instanceValue = Registry.GetValue(RegistryKeyPath, ServerNameString, null);
                if (instanceValue != null)
                {
                    return (string)instanceValue;
                }
            }
            catch(System.Exception e)
            {
                string msg = "Unexpected exception logged in AgentRegistryReader appender, method 'GetServerInstanceName!";
                fileLogger.SendToFileLogger(typeof(AgentRegistryReader), nameof(GetServerInstanceName), Level.Warn, msg, e);
            }
            return instanceName;
        }

        private string GetAgentIdName()
        {
            // Registry.GetValue returns the supplied default when the value name is missing but
            // null when the key itself is missing, so the null-coalescing covers the second case.
            object agentValue = Registry.GetValue(RegistryKeyPath, AgentNameString, DefaultAgentName);
            return (string)(agentValue ?? DefaultAgentName);
        }
    }
}
