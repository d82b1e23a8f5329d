/*
 * Holds one port's figures inside a switch sample: load in and out, stability and health as bytes,
 * plus port number, slot number and state. Every property is required and always written to JSON,
 * so a missing field fails deserialization and a zero is still sent. Equality, hashing and text
 * output each cover all seven properties.
 */
using System.Text;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    public sealed class SwitchSampleDetail
    {
        [JsonRequired]
        [JsonProperty(PropertyName = "loadIn", DefaultValueHandling = DefaultValueHandling.Include)]
        public byte LoadIn { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "loadOut", DefaultValueHandling = DefaultValueHandling.Include)]
        public byte LoadOut { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "stability", DefaultValueHandling = DefaultValueHandling.Include)]
        public byte Stability { get; set; }

        /// <summary>
        /// SwitchSampleBuilder fills this with the port's error percentage, from 0 to 100.
        /// </summary>
        [JsonRequired]
        [JsonProperty(PropertyName = "health", DefaultValueHandling = DefaultValueHandling.Include)]
        public byte Health { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "portNumber", DefaultValueHandling = DefaultValueHandling.Include)]
        public int PortNumber { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "slotNumber", DefaultValueHandling = DefaultValueHandling.Include)]
        public int SlotNumber { get; set; }

        [JsonRequired]
        [JsonProperty(PropertyName = "state", DefaultValueHandling = DefaultValueHandling.Include)]
        public PortState State { get; set; }

        public override bool Equals(object obj)
        {
            if (!(obj is SwitchSampleDetail switchSampleDetail))
            {
                return false;
            }

            // Uses value equality over all seven fields, unlike the builder's comparer, which
            // matches on slot and port only.
            return LoadIn == switchSampleDetail.LoadIn &&
                   LoadOut == switchSampleDetail.LoadOut &&
                   Health == switchSampleDetail.Health &&
                   Stability == switchSampleDetail.Stability &&
                   PortNumber == switchSampleDetail.PortNumber &&
                   State == switchSampleDetail.State &&
                   SlotNumber == switchSampleDetail.SlotNumber;
        }

        public override int GetHashCode()
        {
            // Combines the same seven fields with the 397 multiplier, so equal details hash alike.
            return ((((((LoadIn.GetHashCode() * 397 ^ LoadOut.GetHashCode()) * 397 ^ Health.GetHashCode()) * 397 ^ Stability.GetHashCode()) * 397 ^ PortNumber.GetHashCode()) * 397 ^ State.GetHashCode()) * 397 ^ SlotNumber.GetHashCode());
        }

        public override string ToString()
        {
            // The fields run together with no separator, as in "LoadIn: 5LoadOut: 3Stability: 0…",
            // and 200 is only the starting capacity.
            var sb = new StringBuilder(200);
            sb.Append($"{nameof(LoadIn)}: {LoadIn}");
            sb.Append($"{nameof(LoadOut)}: {LoadOut}");
            sb.Append($"{nameof(Stability)}: {Stability}");
            sb.Append($"{nameof(Health)}: {Health}");
            sb.Append($"{nameof(PortNumber)}: {PortNumber}");
            sb.Append($"{nameof(State)}: {State}");
            sb.Append($"{nameof(SlotNumber)}: {SlotNumber}");
            return sb.ToString();
        }
    }
}
