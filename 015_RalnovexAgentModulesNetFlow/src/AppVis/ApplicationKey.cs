/*
 * Immutable dictionary key combining an application identifier with a DSCP value, compared by
 * value so identical pairs from different records share one aggregate.
 */
using System;
using TorteTro;

namespace Ralnovex.Agent.Modules.NetFlow.AppVis
{
    internal sealed class ApplicationKey
    {
        public ApplicationKey(ApplicationIdentifier applicationIdentifier, byte dscp)
        {
            Dscp = dscp;
            ApplicationIdentifier = applicationIdentifier;
        }

        public ApplicationIdentifier ApplicationIdentifier { get; }
        public byte Dscp { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ApplicationKey && Equals((ApplicationKey) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier spreads the identifier's hash before the XOR with the DSCP,
                // and unchecked lets overflow wrap.
                return (ApplicationIdentifier.GetHashCode()*397) ^ Dscp.GetHashCode();
            }
        }

        private bool Equals(ApplicationKey other)
        {
            // Both parts must match, so the same application under two DSCP values gives two
            // separate keys.
            return ApplicationIdentifier.Equals(other.ApplicationIdentifier) && Dscp == other.Dscp;
        }
    }
}
