/*
 * Deserializes a radio's display_channel element, keeping both the raw text and its integer value.
 */
using System.Xml.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0.Dto
{
    public class RadioDto
    {
        #region Display Channel

        private string displayChannelString;

        [XmlElement("display_channel")]
        public string DisplayChannelString
        {
            get
            {
                return displayChannelString;
            }
            set
            {
                displayChannelString = value;
                // Null or empty text gives 0, and non-numeric text makes int.Parse throw during
                // deserialization.
                DisplayChannel = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
        }

        [XmlIgnore]
        public int DisplayChannel { get; private set; }

        #endregion Display Channel
    }
}
