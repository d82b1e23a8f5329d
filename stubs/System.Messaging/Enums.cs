// Part of the System.Messaging stand-in (see MessageQueue.cs): the enumerations its callers name.
// The error codes are MSMQ's own values.
namespace System.Messaging
{
    public enum MessageQueueErrorCode
    {
        Generic = -1072824319,
        QueueNotFound = -1072824317,
        QueueExists = -1072824315,
        InvalidHandle = -1072824313,
        IOTimeout = -1072824293,
        IllegalFormatName = -1072824290,
        AccessDenied = -1072824283,
        MessageNotFound = -1072824184,
    }

    public enum QueueAccessMode
    {
        Receive = 1,
        Send = 2,
        SendAndReceive = 3,
        Peek = 32,
        ReceiveAndAdmin = 129,
        PeekAndAdmin = 160,
    }

    public enum MessageQueueTransactionType
    {
        None = 0,
        Automatic = 1,
        Single = 3,
    }

    public enum MessageLookupAction
    {
        Current = 16,
        Next = 0,
        Previous = 1,
        First = 4,
        Last = 8,
    }
}
