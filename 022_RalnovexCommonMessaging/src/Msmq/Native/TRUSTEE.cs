/*
 * Describes a trustee for native security calls; a struct defaults to sequential layout, so its
 * field order must stay fixed.
 */
using System;
using System.Messaging; 

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  internal struct TRUSTEE
  {
    public IntPtr pMultipleTrustee;
    public MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;
    public TRUSTEE_FORM TrusteeForm;
    public TrusteeType TrusteeType;
    public IntPtr ptstrName;
  }
}
