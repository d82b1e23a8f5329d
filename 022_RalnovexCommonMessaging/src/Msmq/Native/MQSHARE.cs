/*
 * Queue share modes, numbered by declaration order: MQ_DENY_NONE is 0 and MQ_DENY_RECEIVE_SHARE is
 * 1.
 */
namespace Ralnovex.Common.Messaging.Msmq.Native
{
  internal enum MQSHARE
  {
    MQ_DENY_NONE,
    MQ_DENY_RECEIVE_SHARE
  }
}
