// Stand-in for System.Messaging (MSMQ), which Linux lacks, with only the members that
// Ralnovex.Common.Messaging and Ralnovex.Agent call. Queues, subqueues and messages are folders and
// files under one root folder (see QueueStore), so separate processes share them; waiting reads
// poll the folder. Sends and receives of type Automatic join the ambient transaction. The read
// handle comes from the native stand-in for mqrt.dll (stubs/mqrt), which moves messages between
// the same folders.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace System.Messaging
{
    public class MessageQueue : Component
    {
        public static readonly long InfiniteQueueSize = uint.MaxValue;
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds(uint.MaxValue);

        private string path;
        private string folder;
        private string mainFolder;
        private IntPtr readHandle;

        /// <summary>
        /// Both flags are ignored, so no exclusive receive access is taken, unlike
        /// System.Messaging, where sharedModeDenyReceive denies receive access to other readers.
        /// </summary>
        public MessageQueue(string path, bool sharedModeDenyReceive, bool enableCache, QueueAccessMode accessMode)
        {
            AccessMode = accessMode;
            if (path != null)
            {
                Path = path;
            }
        }

        public QueueAccessMode AccessMode { get; }

        public string Path
        {
            get { return path; }
            set
            {
                path = value ?? throw new ArgumentNullException(nameof(value));
                folder = QueueStore.Folder(value, out mainFolder);
            }
        }

        /// <summary>
        /// The path without its machine part, e.g. private$\hl-agent;gateway.
        /// </summary>
        public string QueueName => path.Substring(path.IndexOf('\\') + 1);

        public string FormatName => "DIRECT=OS:" + path;

        /// <summary>
        /// Label and MaximumQueueSize live on this object only, while System.Messaging writes them
        /// to the queue itself.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        public long MaximumQueueSize { get; set; } = InfiniteQueueSize;

        public MessagePropertyFilter MessageReadPropertyFilter { get; set; } = new MessagePropertyFilter();

        public IntPtr ReadHandle
        {
            get
            {
                if (readHandle == IntPtr.Zero)
                {
                    var result = MQOpenQueue(FormatName, 1, 0, out readHandle);
                    if (result != 0)
                    {
                        throw new MessageQueueException(result);
                    }
                }

                return readHandle;
            }
        }

        /// <summary>
        /// The transactional flag is ignored, unlike System.Messaging, which fixes it when the
        /// queue is created; here sends and receives of type Automatic join the ambient transaction
        /// on any queue.
        /// </summary>
        public static MessageQueue Create(string path, bool transactional)
        {
            var folder = QueueStore.Folder(path, out _);
            if (Directory.Exists(folder))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueExists);
            }

            Directory.CreateDirectory(folder);
            return new MessageQueue(path, false, true, QueueAccessMode.ReceiveAndAdmin);
        }

        public static void Delete(string path)
        {
            var folder = QueueStore.Folder(path, out _);
            if (!Directory.Exists(folder))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            }

            Directory.Delete(folder, true);
        }

        public void Send(object obj, MessageQueueTransactionType transactionType)
        {
            CheckExists();
            // System.Messaging formats any object with the queue's formatter, but this stub
            // accepts Message objects only.
            var message = obj as Message ?? throw new ArgumentException("Only Message objects can be sent.", nameof(obj));
            message.LookupId = QueueStore.NextLookupId();
            message.Id = Guid.NewGuid().ToString() + "\\" + (message.LookupId % int.MaxValue);
            message.SentTime = DateTime.UtcNow;
            message.ExpiresUtc = message.TimeToBeReceived >= InfiniteTimeout ? DateTime.MaxValue : message.SentTime + message.TimeToBeReceived;
            QueueStore.Put(folder, message, transactionType);
        }

        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback)
        {
            CheckExists();
            var completion = new TaskCompletionSource<Message>(stateObject);
            WaitForFirstAsync(timeout).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    completion.SetException(task.Exception.InnerExceptions);
                }
                else
                {
                    completion.SetResult(task.Result);
                }

                callback?.Invoke(completion.Task);
            }, TaskScheduler.Default);
            return completion.Task;
        }

        public Message EndPeek(IAsyncResult asyncResult)
        {
            return ((Task<Message>)asyncResult).GetAwaiter().GetResult();
        }

        public Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            CheckExists();
            var deadline = Deadline(timeout);
            while (true)
            {
                foreach (var lookupId in QueueStore.LookupIds(folder))
                {
                    var message = QueueStore.TryTake(folder, lookupId, transactionType);
                    if (message != null)
                    {
                        return message;
                    }
                }

                WaitOrTimeOut(deadline);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no message in this queue has the lookup id.
        /// </summary>
        public Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransactionType transactionType)
        {
            CheckExists();
            // The action is ignored, as in PeekByLookupId: only this exact lookup id is taken,
            // unlike System.Messaging, where Next, Previous, First and Last pick a message
            // relative to it.
            return QueueStore.TryTake(folder, lookupId, transactionType) ?? throw NotFound(lookupId);
        }

        public Message PeekByLookupId(MessageLookupAction action, long lookupId)
        {
            CheckExists();
            return QueueStore.TryRead(folder, lookupId) ?? throw NotFound(lookupId);
        }

        public MessageEnumerator GetMessageEnumerator2()
        {
            CheckExists();
            return new MessageEnumerator(this);
        }

        public void Purge()
        {
            CheckExists();
            foreach (var lookupId in QueueStore.LookupIds(folder))
            {
                File.Delete(QueueStore.FileName(folder, lookupId));
            }
        }

        /// <summary>
        /// The folder store keeps no access control lists.
        /// </summary>
        public void SetPermissions(AccessControlList dacl)
        {
        }

        /// <summary>
        /// Does nothing here, while System.Messaging restores the queue's default access list.
        /// </summary>
        public void ResetPermissions()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (readHandle != IntPtr.Zero)
            {
                MQCloseQueue(readHandle);
                readHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }

        internal string Folder => folder;

        internal async Task<Message> WaitForFirstAsync(TimeSpan timeout)
        {
            var deadline = Deadline(timeout);
            while (true)
            {
                foreach (var lookupId in QueueStore.LookupIds(folder))
                {
                    var message = QueueStore.TryRead(folder, lookupId);
                    if (message != null)
                    {
                        return message;
                    }
                }

                if (DateTime.UtcNow >= deadline)
                {
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
                }

                await Task.Delay(QueueStore.PollMilliseconds).ConfigureAwait(false);
            }
        }

        internal static DateTime Deadline(TimeSpan timeout)
        {
            // A negative timeout waits forever here, whereas System.Messaging rejects it with
            // ArgumentException.
            return timeout >= InfiniteTimeout || timeout < TimeSpan.Zero ? DateTime.MaxValue : DateTime.UtcNow + timeout;
        }

        internal static void WaitOrTimeOut(DateTime deadline)
        {
            if (DateTime.UtcNow >= deadline)
            {
                throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
            }

            Thread.Sleep(QueueStore.PollMilliseconds);
        }

        /// <summary>
        /// A queue must have been created; a subqueue exists once its queue does.
        /// </summary>
        private void CheckExists()
        {
            if (path == null)
            {
                throw new InvalidOperationException("The queue path has not been set.");
            }

            if (!Directory.Exists(mainFolder))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            }
        }

        private static InvalidOperationException NotFound(long lookupId)
        {
            return new InvalidOperationException("Message requested was not found in the queue specified: " + lookupId);
        }

        [DllImport("mqrt.dll", CharSet = CharSet.Unicode)]
        private static extern int MQOpenQueue(string formatName, int access, int shareMode, out IntPtr handle);

        [DllImport("mqrt.dll")]
        private static extern int MQCloseQueue(IntPtr handle);
    }
}
