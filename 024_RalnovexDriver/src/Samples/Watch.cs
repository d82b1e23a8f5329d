using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ralnovex.Driver.Network;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// What the server asked to be measured: its id, the API's id of the thing measured, the kind
    /// of measurement and, for links, the speed to measure against. Watches are equal by value.
    /// </summary>
    public sealed class Watch : IEquatable<Watch>
    {
        public int Id { get; set; }

        public string ApiId { get; set; }

        public WatchType Type { get; set; }

        public Speed Speed { get; set; } = new Speed();

        /// <summary>
        /// The API id read as the JSON of a T.
        /// </summary>
        public T ToApiId<T>() => JsonConvert.DeserializeObject<T>(ApiId);

        public bool Equals(Watch other) =>
            other != null && Id == other.Id && ApiId == other.ApiId && Type == other.Type && Equals(Speed, other.Speed);

        public override bool Equals(object obj) => Equals(obj as Watch);

        public override int GetHashCode() => (Id * 397) ^ (int)Type;

        public override string ToString() => $"Watch {Id} {Type} {ApiId}";
    }

    public sealed class WatchCollection : List<Watch>
    {
        public WatchCollection()
        {
        }

        public WatchCollection(IEnumerable<Watch> watches) : base(watches)
        {
        }

        public IEnumerable<Watch> OfType(params WatchType[] types) => this.Where(watch => types.Contains(watch.Type));
    }
}
