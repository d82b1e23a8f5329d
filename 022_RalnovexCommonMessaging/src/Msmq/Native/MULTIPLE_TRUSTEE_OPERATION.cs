/*
 * Trustee operation kinds held by TRUSTEE, valued 0 and 1 by declaration order.
 */
namespace Ralnovex.Common.Messaging.Msmq.Native
{
  internal enum MULTIPLE_TRUSTEE_OPERATION
  {
    NO_MULTIPLE_TRUSTEE,
    TRUSTEE_IS_IMPERSONATE
  }
}
