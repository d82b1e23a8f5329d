/*
 * Composite dictionary key pairing an owner id with an item id, compared by value so separately
 * built keys match.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.v1
{
    internal sealed class CacheKey
    {
        public CacheKey(string ownerId, string id)
        {
            this.OwnerId = ownerId;
            this.Id = id;
        }

        public string OwnerId { get; }

        public string Id { get; }

        public override bool Equals(object obj)
        {
            return obj is CacheKey cacheKey 
                   && this.OwnerId == cacheKey.OwnerId
                   && this.Id == cacheKey.Id;
        }

        public override int GetHashCode()
        {
            var hashCode = 555274052;
            // EqualityComparer hashes a null string to 0, so null parts are allowed; multiplying
            // before adding makes (a, b) and (b, a) usually hash differently.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.OwnerId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Id);
            return hashCode;
        }
    }
}
