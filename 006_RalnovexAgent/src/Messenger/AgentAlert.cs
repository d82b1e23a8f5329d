using System;
using System.Collections.Generic;
using System.Net.Mail;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Messenger
{
    /// <summary>
    ///     Represents an alert that can be parsed into JSON and templated.
    /// </summary>
    public class AgentAlert
    {
        /// <summary>
        /// A default value here means unset; the getter then reads the clock on every access.
        /// </summary>
        private DateTime currentDateTime;

        /// <summary>
        ///     Gets the name of the agent.
        /// </summary>
        [JsonProperty("name")]
        public AgentName Name { get; set; }

        /// <summary>
        ///     Gets the friendly name of the agent.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        ///     Gets the description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        ///     Gets the total down-time of the agent.
        /// </summary>
        [JsonProperty("downTime")]
        public TimeSpan DownTime { get; set; }

        /// <summary>
        ///     Gets the interval to elapse before the amber state is reached.
        /// </summary>
        [JsonProperty("amberInterval")]
        public TimeSpan AmberInterval { get; set; }

        /// <summary>
        ///     Gets the interval to elapse before the red state is reached.
        /// </summary>
        [JsonProperty("redInterval")]
        public TimeSpan RedInterval { get; set; }

        /// <summary>
        ///     Gets the list of recipients to notify about the alert.
        /// </summary>
        [JsonProperty("recipients")]
        public MailAddressCollection Recipients { get; set; }

        /// <summary>
        ///     Gets the name of the agent's host.
        /// </summary>
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        /// <summary>
        ///     Gets the operating-system of the agent's host.
        /// </summary>
        [JsonProperty("operatingSystem")]
        public string OperatingSystem { get; set; }

        /// <summary>
        ///     Gets the IP addresses of the agent's host.
        /// </summary>
        [JsonProperty("hostAddresses")]
        public IList<string> HostAddresses { get; set; }

        /// <summary>
        ///     Gets the group name of the agent's host.
        /// </summary>
        [JsonProperty("group")]
        public string Group { get; set; }

        /// <summary>
        ///     Gets the date the user sent a heart-beat to the gateway.
        /// </summary>
        [JsonProperty("lastContactDate")]
        public DateTime LastContactDate { get; set; }

        /// <summary>
        ///     Gets the current date.
        /// </summary>
        public DateTime CurrentDateTime
        {
            // Each read while unset returns a new UtcNow, so two reads of one alert can differ;
            // set a value to fix the time.
            get => currentDateTime == default ? DateTime.UtcNow : currentDateTime;
            set => currentDateTime = value;
        }

        /// <summary>
        ///     Gets the current date as a string.
        /// </summary>
        [JsonProperty("currentDateTimeAsString")]
        public string CurrentDateTimeAsString => CurrentDateTime.ToString("yyyy-MM-dd HH:mm:ss UTC");

        /// <summary>
        ///     Gets the host addresses as a comma-separated <see cref="string" />.
        /// </summary>
        [JsonProperty("hostAddressesAsString")]
        public string HostAddressesAsString => string.Join(", ", HostAddresses);

        /// <summary>
        ///     Gets the downtime in minutes as a <see cref="string" />.
        /// </summary>
        [JsonProperty("downtimeMinutes")]
        public string DowntimeMinutes => DownTime.TotalMinutes.ToString("0m");

        /// <summary>
        ///     Gets the last contact date as a <see cref="string" />.
        /// </summary>
        [JsonProperty("lastContactDateAsString")]
        public string LastContactDateAsString => LastContactDate.ToString("yyyy-MM-dd HH:mm:ss UTC");

        /// <summary>
        ///     Gets the amber-interval in minutes as a <see cref="string" />.
        /// </summary>
        [JsonProperty("amberIntervalMinutes")]
        public string AmberIntervalMinutes => AmberInterval.TotalMinutes.ToString("0m");

        /// <summary>
        ///     Gets the red-interval in minutes as a <see cref="string" />.
        /// </summary>
        [JsonProperty("redIntervalMinutes")]
        public string RedIntervalMinutes => RedInterval.TotalMinutes.ToString("0m");

        /// <summary>
        ///     Gets a value indicating whether this instance warrants a final email report (in or beyond the red state).
        /// </summary>
        [JsonProperty("finalEmail")]
        public bool FinalEmail => DownTime > AmberInterval + RedInterval;
    }
}
