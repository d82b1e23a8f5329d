using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0.Dto
{
    /// <summary>
    /// Text-valued elements are held as strings and parsed in their setters, so an empty element
    /// yields zero instead of a deserializer error.
    /// </summary>
    [Serializable]
    [XmlRoot("ap")]
    public class AccessPointDto
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        #region Client count

        /// <summary>
        /// The raw text is kept so the attribute-mapped property round-trips exactly while
        /// ClientCount holds the parsed value.
        /// </summary>
        private string clientCountString;

        /// <summary>
        /// Gets the string representation of <see cref="ClientCount"/>>.
        /// </summary>
        [XmlElement("client_count")]
        public string ClientCountString
        {
            get
            {
                return clientCountString;
            }
            set
            {
                clientCountString = value;
                // Null or empty maps to zero; any other text must parse as an int or int.Parse
                // throws and the whole XML deserialization fails.
                ClientCount = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
        }

        /// <summary>
        /// Gets the number of clients.
        /// </summary>
        [XmlIgnore]
        public int ClientCount { get; private set; }

        #endregion Client count

        /// <summary>
        /// Gets the device category.
        /// </summary>
        [XmlElement("device_category")]
        public string DeviceCategory { get; set; }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        [XmlElement("firmware")]
        public string Firmware { get; set; }

        /// <summary>
        /// Gets the location/folder the device is grouped into.
        /// </summary>
        [XmlElement("folder")]
        public string Folder { get; set; }

        /// <summary>
        /// Gets whether <see cref="AccessPointDto"/> is up.
        /// </summary>
        [XmlElement("is_up")]
        public bool IsUp { get; set; }

        /// <summary>
        /// Gets the LAN IP.
        /// </summary>
        [XmlElement("lan_ip")]
        public string LanIp { get; set; }

        #region LAN Mac

        /// <summary>
        /// Null or empty input sets LanMac to an empty string, never null.
        /// </summary>
        private string lanMacString;

        /// <summary>
        /// Gets the MAC address as a string without colons, e.g. 'B8:D5:4E:72:2E:92' => B8D54E722E92
        /// </summary>
        [XmlElement("lan_mac")]
        public string LanMacString
        {
            get
            {
                return lanMacString;
            }
            set
            {
                lanMacString = value;
                // Only colons are removed, so 'B8:D5:4E:72:2E:92' becomes 'B8D54E722E92'; other
                // separators such as dashes are kept as they are.
                LanMac = string.IsNullOrEmpty(value) ? "" : lanMacString.Replace(":", "");
            }
        }
        /// <summary>
        /// Gets the lan MAC address.
        /// </summary>
        [XmlIgnore]
        public string LanMac { get; private set; }

        #endregion LAN Mac

        /// <summary>
        /// Gets the device manufacturer.
        /// </summary>
        [XmlElement("mfgr")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets the model.
        /// </summary>
        [XmlElement("model")]
        public string Model { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets whether <see cref="AccessPointDto"/> is in 'planned maintenance mode'.
        /// </summary>
        [XmlElement("planned_maintenance_mode")]
        public bool PlannedMaintenanceMode { get; set; }

        /// <summary>
        /// Gets the remote lan IP.
        /// </summary>
        [XmlElement("remote_lan_ip")]
        public string RemoteLanIp { get; set; }

        /// <summary>
        /// Gets the seriala number.
        /// </summary>
        [XmlElement("serial_number")]
        public string SerialNumber { get; set; }

        #region Uptime

        private string uptimeString;

        /// <summary>
        /// Gets the string representation of <see cref="Uptime"/>.
        /// </summary>
        [XmlElement("snmp_uptime")]
        public string UptimeString
        {
            get
            {
                return uptimeString;
            }
            set
            {
                uptimeString = value;
                // Null or empty gives zero; a value above int.MaxValue or with a fraction makes
                // int.Parse throw during deserialization.
                Uptime = string.IsNullOrEmpty(value) ? 0 : int.Parse(uptimeString);
            }
        }

        /// <summary>
        /// Gets the uptime.
        /// </summary>
        [XmlIgnore]
        public int Uptime { get; private set; }

        #endregion Uptime

        /// <summary>
        /// Gets the <see cref="RadioDto"/> collection.
        /// </summary>
        [XmlElement("radio")]
        public List<RadioDto> Radios { get; set; }
    }
}
