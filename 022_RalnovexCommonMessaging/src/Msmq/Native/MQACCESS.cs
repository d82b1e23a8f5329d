/*
 * Queue access-mode bits; each value is a distinct bit, so modes can be OR-ed together.
 */
using System;

namespace Ralnovex.Common.Messaging.Msmq.Native
{
  [Flags]
  internal enum MQACCESS
  {
    MQ_RECEIVE_ACCESS = 1,
    MQ_SEND_ACCESS = 2,
    MQ_MOVE_ACCESS = 4,
    MQ_PEEK_ACCESS = 0x20,
    MQ_ADMIN_ACCESS = 0x80,
  }
}
