// Part of the System.Messaging stand-in (see MessageQueue.cs).
using System.Runtime.InteropServices;

namespace System.Messaging
{
    [Serializable]
    public class MessageQueueException : ExternalException
    {
        internal MessageQueueException(int error)
            : base("Message Queue error: " + (MessageQueueErrorCode)error, error)
        {
        }

        internal MessageQueueException(MessageQueueErrorCode error)
            : this((int)error)
        {
        }

        public MessageQueueErrorCode MessageQueueErrorCode => (MessageQueueErrorCode)ErrorCode;
    }
}
