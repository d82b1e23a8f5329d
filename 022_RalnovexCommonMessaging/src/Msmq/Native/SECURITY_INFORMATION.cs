using System;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  /// <summary>
  /// This enum is a bit mask, and can be combined:
  /// OWNER_SECURITY_INFORMATION | GROUP_SECURITY_INFORMATION are 0x001 and 0x002
  /// which allows you to change both the owner and group of the SID.
  /// </summary>
  [Flags]
  internal enum SECURITY_INFORMATION : uint
  {
    /// <summary>
    /// Owner and group bits combine, for example 0x001 | 0x002 = 0x003.
    /// </summary>
    OWNER_SECURITY_INFORMATION = 0x00000001,
    GROUP_SECURITY_INFORMATION = 0x00000002,
    DACL_SECURITY_INFORMATION = 0x00000004,
    SACL_SECURITY_INFORMATION = 0x00000008,
    /// <summary>
    /// High bits are set alongside DACL or SACL bits; the uint base keeps 0x80000000 from
    /// overflowing a signed int.
    /// </summary>
    UNPROTECTED_SACL_SECURITY_INFORMATION = 0x10000000,
    UNPROTECTED_DACL_SECURITY_INFORMATION = 0x20000000,
    PROTECTED_SACL_SECURITY_INFORMATION = 0x40000000,
    PROTECTED_DACL_SECURITY_INFORMATION = 0x80000000
  }
}
