/*
 * Extends the System.Messaging access control list with the generic
 * ICollection<AccessControlEntry> interface, so entry sets can be enumerated with LINQ, matched by
 * value and passed to code that takes IEnumerable<AccessControlEntry>. Entries can be copied in
 * from any sequence, either as fresh clones or by reference. Removal and membership tests match
 * entries through AccessControlEntryComparer.Default rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;

namespace Ralnovex.Common.Messaging.Msmq
{
    public sealed class MessageQueueAccessControlList : AccessControlList, ICollection<AccessControlEntry>
    {
        public MessageQueueAccessControlList()
        {
        }

        /// <summary>
        /// With cloneAces true, each entry is rebuilt around a new Trustee with the same name,
        /// system name and type, so later changes to the source entries do not reach this list.
        /// Queue-specific entries keep their MessageQueueAccessRights, while plain entries keep
        /// their generic and standard rights.
        /// </summary>
        public MessageQueueAccessControlList(IEnumerable<AccessControlEntry> acl, bool cloneAces = true)
        {
            if (acl == null)
                throw new ArgumentNullException("acl");
            if (cloneAces)
            {
                foreach (AccessControlEntry a in acl)
                {
                    Trustee t = new Trustee(a.Trustee.Name, a.Trustee.SystemName, a.Trustee.TrusteeType);
                    MessageQueueAccessControlEntry ace = a as MessageQueueAccessControlEntry;
                    if (ace == null)
                    {
                        Add(new AccessControlEntry(t, a.GenericAccessRights, a.StandardAccessRights, a.EntryType));
                    }
                    else
                    {
                        Add(new MessageQueueAccessControlEntry(t, ace.MessageQueueAccessRights, a.EntryType));
                    }
                }
            }
            else
            {
                foreach (AccessControlEntry a in acl)
                {
                    Add(a);
                }
            }
        }

        bool ICollection<AccessControlEntry>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public new IEnumerator<AccessControlEntry> GetEnumerator()
        {
            return this.InnerList.Cast<AccessControlEntry>().GetEnumerator();
        }

        void ICollection<AccessControlEntry>.Add(AccessControlEntry item)
        {
            this.Add(item);
        }

        /// <summary>
        /// Walks the list by index and removes only the first entry the comparer matches, then
        /// reports whether one was found.
        /// </summary>
        public new bool Remove(AccessControlEntry item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            for (int i = 0; i < this.Count; i++)
            {
                AccessControlEntry a = (AccessControlEntry)this.List[i];
                if (AccessControlEntryComparer.Default.Equals(a, item))
                {
                    this.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null item gives false instead of reaching the comparer.
        /// </summary>
        public new bool Contains(AccessControlEntry item)
        {
            return item != null && this.Contains(item, AccessControlEntryComparer.Default);
        }

        void ICollection<AccessControlEntry>.CopyTo(AccessControlEntry[] array, int arrayIndex)
        {
            this.CopyTo(array, arrayIndex);
        }
    }
}
