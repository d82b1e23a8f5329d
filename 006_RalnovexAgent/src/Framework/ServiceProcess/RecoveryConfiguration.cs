/*
 * Holds a service's recovery settings: a command, a reset period, a reboot message and an action
 * collection that is never null.
 */
using System;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
    [System.Diagnostics.DebuggerDisplay("Actions Count={Actions.Count} ResetPeriod={ResetPeriod}")]
    public class RecoveryConfiguration
    {
        public RecoveryConfiguration()
        {
            Actions = new ServiceActionCollection();
        }

        /// <summary>
        /// Lets framework code wrap an existing collection, which must not be null.
        /// </summary>
        internal RecoveryConfiguration(ServiceActionCollection actions)
        {
            Actions = actions ?? throw new ArgumentNullException(paramName: nameof(actions));
        }

        public string Command { get; set; }

        public TimeSpan ResetPeriod { get; set; }

        public string RebootMessage { get; set; }

        public ServiceActionCollection Actions { get; }
    }
}
