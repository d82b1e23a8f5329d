/*
 * Forms a trustee can take, numbered 0 to 4 in declaration order, so TRUSTEE_IS_SID is 0.
 */
namespace Ralnovex.Common.Messaging.Msmq.Native
{
 internal enum TRUSTEE_FORM
 {
   TRUSTEE_IS_SID,
   TRUSTEE_IS_NAME,
   TRUSTEE_BAD_FORM,
   TRUSTEE_IS_OBJECTS_AND_SID,
   TRUSTEE_IS_OBJECTS_AND_NAME
 }
}
