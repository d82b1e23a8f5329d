/*
 * Holds one recovery rule that pairs a failure count with the action to take, with both values
 * kept in the base element's property store under their attribute names.
 */
using System.Configuration;
using System.Diagnostics;

namespace Ralnovex.Agent.Framework.Configuration
{
    [DebuggerDisplay("{Failure} {Action}")]
    public class RecoveryAction : ConfigurationElement
    {
        /// <summary>
        /// Failure must be present and zero or more, so negative values fail validation when the
        /// element is loaded.
        /// </summary>
        [ConfigurationProperty("Failure",
            IsRequired = true)]
        [IntegerValidator(
            MinValue = 0,
            MaxValue = int.MaxValue,
            ExcludeRange = false)]
        public virtual int Failure
        {
            get { return (int)this["Failure"]; }
            set { this["Failure"] = value; }
        }

        [ConfigurationProperty("Action", DefaultValue = "None",
            IsRequired = true)]
        public virtual RecoveryActionType Action
        {
            get { return (RecoveryActionType)this["Action"]; }
            set { this["Action"] = value; }
        }
    }
}
