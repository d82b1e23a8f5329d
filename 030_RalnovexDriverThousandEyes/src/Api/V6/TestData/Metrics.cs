/*
 * Base class for measurement records per agent and per round; subclasses add the metrics
 * themselves.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData
{
    [System.Diagnostics.DebuggerDisplay("\\{AgentId: {AgentId}, RoundId: {RoundId,nq}\\}")]
    public abstract class Metrics
    {
        public int AgentId { get; set; }

        public string AgentName { get; set; }

        public string CountryId { get; set; }

        public string Date { get; set; }

        public string Permalink { get; set; }

        /// <summary>
        /// The round arrives as Unix epoch seconds and becomes a DateTime through
        /// UnixDateTimeConverter.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime RoundId { get; set; }
    }
}
