/*
 * Base of every sample kind: it holds the watch, the timestamp and the status under the JSON names
 * given in the attributes, and its equality compares only these base fields plus the runtime type.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// A measurement for one watch at one sample date.
    /// </summary>
    public abstract class Sample
    {
        protected Sample(WatchType watchType)
        {
            WatchType = watchType;
        }

        [JsonProperty(PropertyName = "type")]
        public WatchType WatchType { get; }

        [JsonProperty(PropertyName = "watchId")]
        public int WatchId { get; set; }

        [JsonProperty(PropertyName = "timestamp")]
        public DateTime TimestampUtc { get; set; }

        [JsonProperty(PropertyName = "status")]
        public SampleStatus SampleStatus { get; set; }

        public override bool Equals(object obj)
        {
            // Subclass fields are not compared here, so two samples of one kind that differ only
            // in their own measurements are equal unless the subclass overrides this.
            return obj is Sample that
                && GetType() == that.GetType()
                && WatchType == that.WatchType
                && WatchId == that.WatchId
                && TimestampUtc == that.TimestampUtc
                && Equals(SampleStatus, that.SampleStatus);
        }

        /// <summary>
        /// Uses only fields that Equals compares, so equal samples always share a hash.
        /// </summary>
        public override int GetHashCode() => (WatchId * 397) ^ TimestampUtc.GetHashCode();

        public override string ToString() => $"{WatchType} WatchId: {WatchId}, TimestampUtc: {TimestampUtc:o}, Status: {SampleStatus}";
    }
}
