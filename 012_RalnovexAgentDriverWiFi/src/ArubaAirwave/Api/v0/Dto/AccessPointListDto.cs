/*
 * XML root of the amp_ap_list document; each ap element deserializes into one AccessPointDto in
 * AccessPoints.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0.Dto
{
    [Serializable]
    [XmlRoot("amp_ap_list")]
    public class AccessPointListDto
    {
        [XmlElement("ap")]
        public List<AccessPointDto> AccessPoints { get; set; }
    }
}
