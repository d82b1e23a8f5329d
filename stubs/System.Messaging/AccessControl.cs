// Part of the System.Messaging stand-in (see MessageQueue.cs): the access control types that
// queue creation builds. The folder store keeps no access control lists.
using System.Collections;

namespace System.Messaging
{
    public enum AccessControlEntryType
    {
        Allow = 1,
        Set = 2,
        Deny = 3,
        Revoke = 4,
    }

    [Flags]
    public enum GenericAccessRights
    {
        None = 0,
        All = 0x10000000,
        Execute = 0x20000000,
        Write = 0x40000000,
        Read = unchecked((int)0x80000000),
    }

    [Flags]
    public enum StandardAccessRights
    {
        None = 0,
        Delete = 0x10000,
        Read = 0x20000,
        ReadSecurity = 0x20000,
        WriteSecurity = 0x40000,
        ModifyOwner = 0x80000,
        Required = 0xd0000,
        Synchronize = 0x100000,
        All = 0x1f0000,
    }

    [Flags]
    public enum MessageQueueAccessRights
    {
        DeleteMessage = 0x1,
        PeekMessage = 0x2,
        ReceiveMessage = DeleteMessage | PeekMessage,
        WriteMessage = 0x4,
        DeleteJournalMessage = 0x8,
        SetQueueProperties = 0x10,
        GetQueueProperties = 0x20,
        DeleteQueue = 0x10000,
        GetQueuePermissions = 0x20000,
        ChangeQueuePermissions = 0x40000,
        TakeQueueOwnership = 0x80000,
        FullControl = 0xf003f,
    }

    public enum TrusteeType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        Domain = 3,
        Alias = 4,
        Computer = 5,
    }

    public class Trustee
    {
        public Trustee()
        {
        }

        public Trustee(string name)
            : this(name, null, TrusteeType.Unknown)
        {
        }

        public Trustee(string name, string systemName, TrusteeType trusteeType)
        {
            Name = name;
            SystemName = systemName;
            TrusteeType = trusteeType;
        }

        /// <summary>
        /// A null name is stored as it is here, while the System.Messaging setter throws
        /// ArgumentNullException.
        /// </summary>
        public string Name { get; set; }

        public string SystemName { get; set; }

        public TrusteeType TrusteeType { get; set; }
    }

    public class AccessControlEntry
    {
        public AccessControlEntry()
        {
        }

        /// <summary>
        /// The arguments are stored unchecked here, while System.Messaging rejects a null trustee.
        /// </summary>
        public AccessControlEntry(Trustee trustee, GenericAccessRights genericAccessRights, StandardAccessRights standardAccessRights, AccessControlEntryType entryType)
        {
            Trustee = trustee;
            GenericAccessRights = genericAccessRights;
            StandardAccessRights = standardAccessRights;
            EntryType = entryType;
        }

        public AccessControlEntryType EntryType { get; set; }

        public GenericAccessRights GenericAccessRights { get; set; }

        public StandardAccessRights StandardAccessRights { get; set; }

        public Trustee Trustee { get; set; }
    }

    public class MessageQueueAccessControlEntry : AccessControlEntry
    {
        public MessageQueueAccessControlEntry(Trustee trustee, MessageQueueAccessRights rights, AccessControlEntryType entryType)
            : base(trustee, GenericAccessRights.None, StandardAccessRights.None, entryType)
        {
            MessageQueueAccessRights = rights;
        }

        public MessageQueueAccessRights MessageQueueAccessRights { get; set; }
    }

    public class AccessControlList : CollectionBase
    {
        public int Add(AccessControlEntry entry)
        {
            return List.Add(entry);
        }

        public bool Contains(AccessControlEntry entry)
        {
            return List.Contains(entry);
        }

        public void Remove(AccessControlEntry entry)
        {
            List.Remove(entry);
        }

        public void CopyTo(AccessControlEntry[] array, int index)
        {
            List.CopyTo(array, index);
        }
    }
}
