/*
 * Owns a native MSMQ queue handle and closes it with MQCloseQueue when released. IsInvalid also
 * reports true once the handle is closed, so callers checking it skip closed handles.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ralnovex.Common.Messaging.Msmq
{
    internal sealed class MsmqHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("mqrt.dll", CharSet = CharSet.Unicode, EntryPoint = "MQCloseQueue")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        private static extern int MQCloseQueue(IntPtr handle);

        /// <summary>
        /// Instances come from P/Invoke marshalling of out parameters such as MQOpenQueue's.
        /// </summary>
        private MsmqHandle()
            : base(true)
        {
        }

        public override bool IsInvalid
        {
            get
            {
                return base.IsInvalid || IsClosed;
            }
        }

        protected override bool ReleaseHandle()
        {
            return MQCloseQueue(handle) == 0;
        }
    }
}
