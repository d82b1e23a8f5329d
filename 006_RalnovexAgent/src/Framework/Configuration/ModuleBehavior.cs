/*
 * Binds one moduleBehavior configuration element to typed properties: each property reads and
 * writes the element's value under its attribute name, and the configuration system supplies the
 * declared default when the attribute is absent.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// How the agent runs one module, or every module without a behaviour of its own when
    /// IsDefaultBehavior is set.
    /// </summary>
    [DebuggerDisplay("{ModuleName} Default: {IsDefaultBehavior} ShutdownTimeout: {ShutdownTimeout}")]
    public sealed class ModuleBehavior : ConfigurationElement
    {
        /// <summary>
        /// These names are both the XML attribute names and the keys of the element's values, so
        /// renaming one changes what configuration files must contain.
        /// </summary>
        private const string KeyModuleName = "moduleName";
        private const string KeyIsDefaultBehavior = "isDefaultBehavior";
        private const string KeyShutdownTimeout = "shutdownTimeout";

        [ConfigurationProperty(KeyModuleName, DefaultValue = "")]
        public string ModuleName
        {
            get { return (string)this[KeyModuleName]; }
            set { this[KeyModuleName] = value; }
        }

        [ConfigurationProperty(KeyIsDefaultBehavior, DefaultValue = false)]
        public bool IsDefaultBehavior
        {
            get { return (bool)this[KeyIsDefaultBehavior]; }
            set { this[KeyIsDefaultBehavior] = value; }
        }

        /// <summary>
        /// The configuration system converts this default text to a TimeSpan of one minute when
        /// shutdownTimeout is not given.
        /// </summary>
        [ConfigurationProperty(KeyShutdownTimeout, DefaultValue = "00:01:00")]
        public TimeSpan ShutdownTimeout
        {
            get { return (TimeSpan)this[KeyShutdownTimeout]; }
            set { this[KeyShutdownTimeout] = value; }
        }
    }
}
