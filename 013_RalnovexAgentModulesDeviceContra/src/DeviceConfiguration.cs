/*
 * Serializable entry for one device with parent and watch strings; Name is marked ignored, so it
 * never serializes.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Device.Contracts
{
    [DataContract]
    public class DeviceConfiguration
    {
        [DataMember]
        public string ParentId { get; set; }

        [DataMember]
        public string Device { get; set; }

        [IgnoreDataMember]
        public string Name { get; set; }

        [DataMember]
        public string Watches { get; set; }
    }
}
