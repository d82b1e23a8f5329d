/*
 * Provides a single shared comparer that treats two access control entries as equal when their
 * entry type, rights and trustee match, ignoring case in trustee names. GetHashCode leaves out the
 * message-queue rights, so entries that Equals accepts still get matching hash codes.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.Threading;

namespace Ralnovex.Common.Messaging.Msmq
{
    public sealed class AccessControlEntryComparer : IEqualityComparer<AccessControlEntry>
    {
        private static AccessControlEntryComparer @default;

        public static AccessControlEntryComparer Default
        {
            // Under a race, several instances may be constructed, but only one is stored and
            // returned to every caller.
            get { return LazyInitializer.EnsureInitialized(ref @default, () => new AccessControlEntryComparer()); }
        }

        private AccessControlEntryComparer()
        {
        }

        public bool Equals(AccessControlEntry x, AccessControlEntry y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.EntryType == y.EntryType
                && x.GenericAccessRights == y.GenericAccessRights
                && x.StandardAccessRights == y.StandardAccessRights
                && (x as MessageQueueAccessControlEntry)?.MessageQueueAccessRights == (y as MessageQueueAccessControlEntry)?.MessageQueueAccessRights
                && x.Trustee.TrusteeType == y.Trustee.TrusteeType
                && StringComparer.OrdinalIgnoreCase.Equals(x.Trustee.Name, y.Trustee.Name)
                && StringComparer.OrdinalIgnoreCase.Equals(x.Trustee.SystemName, y.Trustee.SystemName);
        }

        public int GetHashCode(AccessControlEntry obj)
        {
            if (obj == null)
            {
                return 0;
            }

            int hashCode = 37;

            hashCode = (hashCode*397) + obj.EntryType.GetHashCode();
            hashCode = (hashCode*397) + obj.GenericAccessRights.GetHashCode();
            hashCode = (hashCode*397) + obj.StandardAccessRights.GetHashCode();
            hashCode = (hashCode*397) + obj.Trustee.TrusteeType.GetHashCode();
            // A null name adds zero, and the case-insensitive hash matches the OrdinalIgnoreCase
            // test in Equals.
            hashCode = (hashCode*397) + (obj.Trustee.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Trustee.Name));
            hashCode = (hashCode*397) + (obj.Trustee.SystemName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Trustee.SystemName));

            return hashCode;
        }
    }
}
