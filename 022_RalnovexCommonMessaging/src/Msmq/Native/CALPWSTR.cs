/*
 * Mirrors a native counted string array: an element count, then a pointer to the elements.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  [StructLayout(LayoutKind.Sequential)]
  internal struct CALPWSTR
  {
    public uint cElems;
    public IntPtr pElems;
  }
}
