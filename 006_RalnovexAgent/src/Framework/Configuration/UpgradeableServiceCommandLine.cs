using System;
using System.ComponentModel;
using System.Configuration;
using Ralnovex.Agent.Serialisation;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// Start arguments of a service that may be started after an upgrade: /upgradeFrom names the
    /// version it replaced.
    /// </summary>
    public class UpgradeableServiceCommandLine : CommandLine
    {
        private const string KeyUpgradeFrom = "upgradeFrom";

        [ConfigurationProperty(KeyUpgradeFrom)]
        [TypeConverter(typeof(VersionTypeConverter))]
        public Version UpgradeFrom
        {
            get { return (Version)this[KeyUpgradeFrom]; }
            set { this[KeyUpgradeFrom] = value; }
        }
    }
}
