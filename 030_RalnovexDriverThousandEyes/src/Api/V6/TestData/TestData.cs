/*
 * Base class for test result payloads, holding the time range they cover, parsed from ISO 8601
 * strings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData
{
    public abstract class TestData
    {
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime From { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime To { get; set; }
    }
}
