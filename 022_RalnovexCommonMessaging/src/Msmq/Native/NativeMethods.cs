/*
 * P/Invoke declarations and constants for the MSMQ runtime library mqrt.dll, used by the extension
 * methods and handle types of this namespace.
 */
using System;
using System.Runtime.InteropServices;
using System.Transactions;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
    internal static class NativeMethods
    {
        public const int MQ_OK = 0;

        public const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Returned by MQGetQueueSecurity when the supplied buffer cannot hold the descriptor; the
        /// required size comes back through lpnLengthNeeded.
        /// </summary>
        public const int MQ_ERROR_SECURITY_DESCRIPTOR_TOO_SMALL = -1072824285;

        public const int OWNER_SECURITY_INFORMATION = 0x00000001;

        public const int PROPID_MGMT_QUEUE_SUBQUEUE_NAMES = 27;

        public const ushort VT_NULL = 0x0001;

        /// <summary>
        /// Passed as pTransaction to the IntPtr overload of MQMoveMessage when no ambient
        /// transaction exists.
        /// </summary>
        public static readonly IntPtr MQ_SINGLE_MESSAGE = new IntPtr(3);

        /// <summary>
        /// The two overloads differ only in the transaction argument: a DTC transaction object
        /// marshalled as a COM interface, or a raw pointer value.
        /// </summary>
        [DllImport("mqrt.dll")]
        public static extern int MQMoveMessage(IntPtr sourceQueue, MsmqHandle targetQueue, long lookupID, IDtcTransaction pTransaction);

        [DllImport("mqrt.dll")]
        public static extern int MQMoveMessage(IntPtr sourceQueue, MsmqHandle targetQueue, long lookupID, IntPtr pTransaction);

        [DllImport("mqrt.dll", CharSet = CharSet.Unicode)]
        public static extern int MQOpenQueue(string formatName, MQACCESS access, MQSHARE shareMode, out MsmqHandle handle);

        [DllImport("mqrt.dll", CharSet = CharSet.Unicode)]
        public static extern int MQGetQueueSecurity(string lpwcsFormatName, SECURITY_INFORMATION SecurityInformation,
            IntPtr pSecurityDescriptor, int nLength, out int lpnLengthNeeded);

        [DllImport("mqrt.dll", CharSet = CharSet.Unicode)]
        internal static extern int MQMgmtGetInfo(string pMachineName, string pObjectName, ref MQMGMTPROPS pMgmtProps);

        [DllImport("mqrt.dll")]
        internal static extern int MQFreeMemory(IntPtr pvMemory);

    }
}
