using System.Runtime.InteropServices;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  /// <summary>
  /// A PROPVARIANT holding only the member that the management call returns: the counted string
  /// array, at offset 8 after the type tag and reserved words.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal struct MQPROPVARIANT
  {
    [FieldOffset(0)]
    public ushort vt;

    [FieldOffset(8)]
    public CALPWSTR stringArrayValue;
  }
}
