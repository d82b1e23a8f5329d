/*
 * Serializable device configuration set: a list of device entries plus a flag marking a partial
 * update.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Device.Contracts
{
    [DataContract]
    public class Configuration
    {
        public Configuration( )
        {
            // DataContractSerializer skips constructors, so a deserialized payload without Devices
            // still leaves the list null.
            Devices = new List<DeviceConfiguration>( );
        }

        [DataMember]
        public List<DeviceConfiguration> Devices { get; set; }

        [DataMember]
        public bool IsPartialUpdate { get; set; }

        public static Configuration Empty( ) => new Configuration( );
    }
}
