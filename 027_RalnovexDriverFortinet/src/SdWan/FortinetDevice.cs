/*
 * Abstract base for Fortinet devices. It adds an abstract Hostname and a shared Host details
 * object to Device. Two instances are equal only if they have the same runtime type, equal base
 * state and equal Host.
 */
using Ralnovex.Driver.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [Manufacturer(Name = "Fortinet")]
    [System.Diagnostics.DebuggerDisplay("ID: {Id} Name: {Name,nq} Model: {Host?.Model,nq}")]
    public abstract class FortinetDevice : Device, IDeviceInformation
    {
        protected FortinetDevice()
        {
        }

        protected FortinetDevice(string id)
            : base(id)
        {
        }

        public abstract string Hostname { get; set; }
        
        public HostDetails Host { get; set; }

        /// <summary>
        /// Host is compared with static object.Equals, so two null Hosts count as equal.
        /// </summary>
        protected bool Equals(FortinetDevice other)
        {
            return base.Equals(other) && Equals(Host, other.Host);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact runtime-type check, so a subclass instance never equals a base or sibling
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FortinetDevice)obj);
        }

        /// <summary>
        /// The hash comes from the base only, so changing Host does not change it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
