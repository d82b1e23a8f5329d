// Part of the System.Messaging stand-in (see MessageQueue.cs): a cursor over a queue's messages in
// lookup id order that sees messages added and removed while it moves.
using System.Collections;
using System.Linq;

namespace System.Messaging
{
    /// <summary>
    /// Each move rereads the queue folder's lookup ids and steps to the smallest one above the
    /// cursor (-1 means before the first), and reads and takes go through QueueStore by that id.
    /// </summary>
    public class MessageEnumerator : IEnumerator, IDisposable
    {
        private readonly MessageQueue queue;
        private long current = -1;

        internal MessageEnumerator(MessageQueue queue)
        {
            this.queue = queue;
        }

        object IEnumerator.Current => Current;

        public Message Current
        {
            get
            {
                if (current < 0)
                {
                    throw new InvalidOperationException("The cursor is not on a message.");
                }

                return QueueStore.TryRead(queue.Folder, current) ?? throw new MessageQueueException(MessageQueueErrorCode.MessageNotFound);
            }
        }

        public bool MoveNext()
        {
            var next = QueueStore.LookupIds(queue.Folder).Where(id => id > current).DefaultIfEmpty(-1).First();
            if (next < 0)
            {
                return false;
            }

            current = next;
            return true;
        }

        public bool MoveNext(TimeSpan timeout)
        {
            var deadline = MessageQueue.Deadline(timeout);
            while (!MoveNext())
            {
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }

                System.Threading.Thread.Sleep(QueueStore.PollMilliseconds);
            }

            return true;
        }

        /// <summary>
        /// Takes the message under the cursor and leaves the cursor before the next one.
        /// </summary>
        public Message RemoveCurrent(TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            if (current < 0 && !MoveNext(timeout))
            {
                throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
            }

            return QueueStore.TryTake(queue.Folder, current, transactionType) ?? throw new MessageQueueException(MessageQueueErrorCode.MessageNotFound);
        }

        public void Reset()
        {
            current = -1;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike System.Messaging, where it closes the cursor.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
