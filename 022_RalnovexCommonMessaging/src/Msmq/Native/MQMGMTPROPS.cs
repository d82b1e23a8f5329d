/*
 * Native management-property block in declared order: a property count, then pointers to property
 * IDs, values and statuses.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct MQMGMTPROPS
  {
    public uint cProp;
    public IntPtr aPropID;
    public IntPtr aPropVar;
    public IntPtr status;
  }
}
