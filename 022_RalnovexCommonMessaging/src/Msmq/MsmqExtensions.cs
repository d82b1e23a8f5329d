/*
 * Fills gaps in System.Messaging by calling the MSMQ runtime library directly: detecting whether
 * it loads, opening native queue handles, moving a message by lookup ID into a subqueue, reading a
 * queue's DACL and listing its subqueues, plus parsing subqueue names out of queue paths. Native
 * return codes go through IsFatalError, and failing codes become
 * System.Messaging.MessageQueueException through a factory built once in the static constructor. A
 * missing mqrt.dll surfaces as DllNotFoundException, which IsMsmqInstalled turns into false and
 * the open and move helpers turn into InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Messaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Transactions;
using Ralnovex.Common.Messaging.Msmq.Native;
using Microsoft.Win32;

namespace Ralnovex.Common.Messaging.Msmq
{
    internal static class MsmqExtensions
    {
        public const string FormatNamePathPrefix = "FORMATNAME:";

        public const string LabelPathPrefix = "LABEL:";

        public const char SubqueueNameSeparatorChar = ';';

        public const char PathSeparatorChar = '\\';

        public const string PathSeparatorString = "\\";

        /// <summary>
        /// Wraps the non-public int-code constructor of System.Messaging.MessageQueueException, so
        /// native error codes raise the same exception type the managed API raises.
        /// </summary>
        private static readonly Func<int, System.Messaging.MessageQueueException> msmqExceptionFactory;

        static MsmqExtensions()
        {
            // The constructor is found by reflection once and compiled into a delegate, so each
            // later error is raised by a direct delegate call.
            ConstructorInfo ctor = typeof(System.Messaging.MessageQueueException).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);

            ParameterExpression param = Expression.Parameter(typeof(int));
            msmqExceptionFactory = Expression.Lambda<Func<int, System.Messaging.MessageQueueException>>(Expression.New(ctor, param), param).Compile();
        }

        public static bool IsMsmqInstalled()
        {
            MsmqHandle handle = null;
            try
            {
                // Only whether the call reaches mqrt.dll matters here: its return code is ignored,
                // and any valid handle it yields is closed in the finally block.
                NativeMethods.MQOpenQueue(null, MQACCESS.MQ_PEEK_ACCESS, MQSHARE.MQ_DENY_NONE, out handle);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            finally
            {
                if (handle != null && !handle.IsInvalid)
                    handle.Close();
            }

            return true;
        }

        public static string SubqueueName(this MessageQueue messageQueue)
        {
            if (messageQueue == null)
                throw new ArgumentNullException("messageQueue");
            if (string.IsNullOrWhiteSpace(messageQueue.QueueName))
                throw new ArgumentException("Message queue path is empty.", "messageQueue");
            return SubqueueName(messageQueue.QueueName);
        }

        public static string SubqueueName(string queueName)
        {
            if (queueName == null)
                throw new ArgumentNullException("queueName");
            if (string.IsNullOrWhiteSpace(queueName))
                throw new ArgumentException("Message queue path is empty.", "queueName");
            // The last separator splits the path, e.g. private$\orders;retry yields retry. A
            // separator in first or last position, or a tail longer than MaxSubqueueNameLength
            // (31), is rejected; a path with no separator returns null.
            int separatorIndex = queueName.LastIndexOf(SubqueueNameSeparatorChar);
            if (separatorIndex >= 0)
            {
                separatorIndex++;
                if (separatorIndex == 1 || separatorIndex == queueName.Length || (queueName.Length - separatorIndex) > MsmqFactory.MaxSubqueueNameLength)
                    throw new ArgumentException("Message queue path is invalid.", "queueName");

                return queueName.Substring(separatorIndex);
            }
            return null;
        }

        public static MsmqHandle OpenQueueHandle(this MessageQueue msmq, MQACCESS access, bool denySharedReceive)
        {
            if (msmq == null)
                throw new ArgumentNullException("msmq");

            if (string.IsNullOrEmpty(msmq.Path))
                throw new ArgumentException("MSMQ path is empty.", "msmq");

            MsmqHandle handle;
            int res;
            try
            {
                // denySharedReceive asks for MQ_DENY_RECEIVE_SHARE so no other opener can receive
                // from the queue while this handle is open; otherwise sharing is unrestricted.
                res = NativeMethods.MQOpenQueue(msmq.FormatName, access, denySharedReceive ? MQSHARE.MQ_DENY_RECEIVE_SHARE : MQSHARE.MQ_DENY_NONE, out handle);
            }
            catch (DllNotFoundException)
            {
                throw new InvalidOperationException("MSMQ not installed.");
            }

            // Success and informational codes pass; the caller owns the returned handle and must
            // dispose it.
            if (IsFatalError(res))
                throw msmqExceptionFactory(res);

            return handle;
        }

        public static void Move(this MessageQueue sourceQueue, long lookupId, MsmqHandle targetSubqueue)
        {
            if (sourceQueue == null)
                throw new ArgumentNullException("sourceQueue");
            if (targetSubqueue == null)
                throw new ArgumentNullException("targetSubqueue");

            IDtcTransaction nativeTransaction = null;

            // When an ambient System.Transactions transaction exists, the move enlists in it
            // through its DTC form, so it commits or rolls back with that transaction.
            Transaction tx = Transaction.Current;
            if (tx != null)
            {
                nativeTransaction = TransactionInterop.GetDtcTransaction(tx);
            }

            int result;
            try
            {
                if (nativeTransaction == null)
                {
                    // Without an ambient transaction, the IntPtr overload passes the
                    // MQ_SINGLE_MESSAGE constant in the transaction slot.
                    result = NativeMethods.MQMoveMessage(sourceQueue.ReadHandle, targetSubqueue, lookupId, NativeMethods.MQ_SINGLE_MESSAGE);
                }
                else
                {
                    result = NativeMethods.MQMoveMessage(sourceQueue.ReadHandle, targetSubqueue, lookupId, nativeTransaction);
                }
            }
            catch (DllNotFoundException)
            {
                throw new InvalidOperationException("MSMQ not installed.");
            }

            if (IsFatalError(result))
                throw msmqExceptionFactory(result);
        }

        public static ICollection<AccessControlEntry> GetPermissions(this MessageQueue queue)
        {
            // The descriptor is read into a pinned 200-byte buffer first; if MSMQ answers that it
            // is too small, that handle is freed and the call is repeated once with a buffer of
            // the size MSMQ reported.
            byte[] buff = new byte[200];
            GCHandle hBuff = GCHandle.Alloc(buff, GCHandleType.Pinned);
            try
            {
                int size;
                int res = NativeMethods.MQGetQueueSecurity(queue.FormatName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                                                           hBuff.AddrOfPinnedObject(), buff.Length, out size);
                if (res == NativeMethods.MQ_ERROR_SECURITY_DESCRIPTOR_TOO_SMALL)
                {
                    hBuff.Free();
                    buff = new byte[size];
                    hBuff = GCHandle.Alloc(buff, GCHandleType.Pinned);
                    res = NativeMethods.MQGetQueueSecurity(queue.FormatName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                                                           hBuff.AddrOfPinnedObject(), buff.Length, out size);
                }
                if (res != NativeMethods.MQ_OK)
                    throw msmqExceptionFactory(res);
            }
            finally
            {
                // hBuff is whichever handle is still pinned: the first one if no retry happened,
                // the second otherwise.
                if (hBuff.IsAllocated)
                    hBuff.Free();
            }

            // Only the DACL was requested, so only the discretionary ACL is walked; each SID is
            // translated to an account name and its access mask is cast directly to
            // MessageQueueAccessRights.
            RawSecurityDescriptor raw = new RawSecurityDescriptor(buff, 0);

            MessageQueueAccessControlList acl = new MessageQueueAccessControlList();
            AceEnumerator en = raw.DiscretionaryAcl.GetEnumerator();
            while (en.MoveNext())
            {
                KnownAce ace = (KnownAce)en.Current;
                MessageQueueAccessControlEntry acebase = new MessageQueueAccessControlEntry(
                    new Trustee(ace.SecurityIdentifier.Translate(typeof(NTAccount)).Value), (MessageQueueAccessRights)ace.AccessMask,
                    GetAccessControlEntryType(ace));
                acl.Add(acebase);
            }

            return acl;
        }

        public static IEnumerable<string> GetSubqueueNames(this MessageQueue queue)
        {
            if (queue == null)
                throw new ArgumentNullException("queue");

            // One property is requested; its ID, result variant and status each live in separate
            // unmanaged blocks that the finally block frees on every path.
            MQMGMTPROPS props = new MQMGMTPROPS { cProp = 1 };

            // result starts as VT_NULL, so the finally block calls MQFreeMemory only after MSMQ
            // has actually filled the variant.
            MQPROPVARIANT result = new MQPROPVARIANT { vt = NativeMethods.VT_NULL };
            IntPtr[] items = null;
            try
            {
                props.aPropID = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(props.aPropID, NativeMethods.PROPID_MGMT_QUEUE_SUBQUEUE_NAMES);

                props.aPropVar = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MQPROPVARIANT)));
                Marshal.StructureToPtr(new MQPROPVARIANT { vt = NativeMethods.VT_NULL }, props.aPropVar, false);

                props.status = Marshal.AllocHGlobal(4);
                Marshal.WriteInt32(props.status, NativeMethods.MQ_OK);

                int hResult = NativeMethods.MQMgmtGetInfo(null, "QUEUE=" + queue.FormatName, ref props);
                if (IsFatalError(hResult))
                    throw msmqExceptionFactory(hResult);

                // A fatal call result throws, but a failing per-property status gives an empty
                // sequence, not an exception.
                if (Marshal.ReadInt32(props.status) != NativeMethods.MQ_OK)
                    return Enumerable.Empty<string>();

                result = (MQPROPVARIANT)Marshal.PtrToStructure(props.aPropVar, typeof(MQPROPVARIANT));

                // pElems points to cElems native string pointers; the pointers are copied into
                // items, then each is read as a Unicode string, so the managed strings outlive the
                // native memory freed below.
                items = new IntPtr[result.stringArrayValue.cElems];
                string[] elems = new string[items.Length];
                Marshal.Copy(result.stringArrayValue.pElems, items, 0, items.Length);
                for (int i = 0; i < result.stringArrayValue.cElems; i++)
                {
                    elems[i] = Marshal.PtrToStringUni(items[i]);
                }

                return elems;
            }
            finally
            {
                // Each string is freed before the array that holds their pointers.
                if (result.vt != NativeMethods.VT_NULL)
                {
                    if (items != null)
                    {
                        for (int i = 0; i < (int)result.stringArrayValue.cElems; i++)
                        {
                            NativeMethods.MQFreeMemory(items[i]);
                        }
                    }

                    NativeMethods.MQFreeMemory(result.stringArrayValue.pElems);
                }

                Marshal.FreeHGlobal(props.aPropID);
                Marshal.FreeHGlobal(props.aPropVar);
                Marshal.FreeHGlobal(props.status);
            }
        }

        private static AccessControlEntryType GetAccessControlEntryType(KnownAce ace)
        {
            switch (ace.AceType)
            {
                case AceType.AccessAllowed:
                    return AccessControlEntryType.Allow;
                case AceType.AccessDenied:
                    return AccessControlEntryType.Deny;
                default:
                    // Only allow and deny ACEs map to entry types; any other ACE in the DACL makes
                    // GetPermissions throw.
                    throw new MessageQueueException("Unknown ACE type : " + ace.AceType);
            }
        }

        private static bool IsFatalError(int error)
        {
            // Zero is success and codes whose top two bits are 01 are informational; every other
            // nonzero code counts as fatal, e.g. any negative code such as
            // MQ_ERROR_SECURITY_DESCRIPTOR_TOO_SMALL has the top bit set.
            return (error & 0xC0000000) != 0x40000000 && error != 0;
        }
    }
}
