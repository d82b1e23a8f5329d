/*
 * Serializable payload that carries host, agent and logger details plus a list of rendered log
 * lines, mapped to lowercase JSON property names through JsonPropertyName. Lines are added through
 * AddLogMessage and leave through LogMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Ralnovex.Log4Net.HttpLogAppender.Dtos
{
    /// <summary>
    /// Used to send Agent Log messages ultimately to Ralnovex remote server.
    /// </summary>
    public class AgentLogMessage
    {
        private IList<string> logEntries;
        public AgentLogMessage()
        {
            // The capacity of 512 only presizes the list, and more entries still grow it. String
            // properties start empty rather than null, so unset fields serialize as empty strings.
            logEntries = new List<string>(512);
            AgentName = string.Empty;
            MachineName = string.Empty;
            Domain = string.Empty;
            HostName = string.Empty;
            LoggerName = string.Empty;
            UserName = string.Empty;
        }

        public void AddLogMessage(string logMsg)
        {
            logEntries.Add(logMsg);
        }

        [JsonInclude]
        [JsonPropertyName("agentname")]
        public string AgentName { get; set; }

        [JsonInclude]
        [JsonPropertyName("machinename")]
        public string MachineName { get; set; }

        [JsonInclude]
        [JsonPropertyName("username")]
        public string UserName { get; set; }  

        [JsonInclude]
        [JsonPropertyName("loggername")]
        public string LoggerName { get; set; }

        [JsonInclude]
        [JsonPropertyName("utctimestamp")]
        public DateTime UtcTimeStamp { get; set; }

        [JsonInclude]
        [JsonPropertyName("localtimestamp")]
        public DateTime LocalTimeStamp { get; set; }

        [JsonInclude]
        [JsonPropertyName("domain")]
        public string Domain { get; set; }

        [JsonInclude]
        [JsonPropertyName("hostname")]
        public string  HostName { get; set; }

        [JsonInclude]
        [JsonPropertyName("discardedLogMessageCount")]
        public int  DiscardedLogMessageCount { get; set; }

        [JsonInclude]
        [JsonPropertyName("logmessages")]
        public string[] LogMessages 
        { 
            // The getter copies the list into a new array on every read, so changing the returned
            // array leaves the stored entries untouched. The setter replaces the whole list
            // instead of appending to it.
            get => logEntries.ToArray();   
            set => logEntries = value.ToList(); 
        }
    }
}
