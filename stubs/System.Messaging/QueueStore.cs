// Part of the System.Messaging stand-in (see MessageQueue.cs): the folders and files behind the
// queues, shared by every process that uses the same root folder (the MSMQ_ROOT environment
// variable, default /var/tmp/msmq). A queue is <root>/<queue name>, a subqueue a folder inside it,
// a message a file <lookup id, 20 digits>.msg, written to <root>/.tmp first and renamed into place.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Transactions;

namespace System.Messaging
{
    internal static class QueueStore
    {
        internal const int PollMilliseconds = 50;
        private static long lastLookupId;

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("MSMQ_ROOT");
                return string.IsNullOrEmpty(root) ? "/var/tmp/msmq" : root;
            }
        }

        internal static string TempFolder
        {
            get
            {
                var folder = Path.Combine(Root, ".tmp");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// The folder of a path or format name: the text after its last '\', lower-cased, with a
        /// ";subqueue" suffix as a child folder (the same rule as stubs/mqrt).
        /// </summary>
        internal static string Folder(string name, out string mainFolder)
        {
            var queue = name.Substring(name.LastIndexOf('\\') + 1).ToLowerInvariant();
            if (queue.Length == 0)
            {
                throw new MessageQueueException(MessageQueueErrorCode.IllegalFormatName);
            }

            var parts = queue.Split(';');
            mainFolder = Path.Combine(Root, parts[0]);
            return parts.Length > 1 ? Path.Combine(mainFolder, parts[1]) : mainFolder;
        }

        internal static string FileName(string folder, long lookupId)
        {
            return Path.Combine(folder, lookupId.ToString("D20") + ".msg");
        }

        /// <summary>
        /// Lookup ids grow with the clock, so the files sort in the order they were sent.
        /// </summary>
        internal static long NextLookupId()
        {
            while (true)
            {
                var last = Interlocked.Read(ref lastLookupId);
                var next = Math.Max(DateTime.UtcNow.Ticks, last + 1);
                if (Interlocked.CompareExchange(ref lastLookupId, next, last) == last)
                {
                    return next;
                }
            }
        }

        internal static IEnumerable<long> LookupIds(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<long>();
            }

            return Directory.GetFiles(folder, "*.msg")
                .Select(file => long.TryParse(Path.GetFileNameWithoutExtension(file), out var id) ? id : -1)
                .Where(id => id >= 0)
                .OrderBy(id => id)
                .ToList();
        }

        /// <summary>
        /// Null when the message is gone; a message past its time to be received is removed.
        /// </summary>
        internal static Message TryRead(string folder, long lookupId)
        {
            var file = FileName(folder, lookupId);
            Message message;
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    message = Message.Read(stream);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }

            if (message.ExpiresUtc <= DateTime.UtcNow)
            {
                File.Delete(file);
                return null;
            }

            return message;
        }

        /// <summary>
        /// Takes the message out of its queue, for good when the ambient transaction commits (or at
        /// once without one), back into the queue when it rolls back. Null when it is gone.
        /// </summary>
        internal static Message TryTake(string folder, long lookupId, MessageQueueTransactionType transactionType)
        {
            var message = TryRead(folder, lookupId);
            if (message == null)
            {
                return null;
            }

            var file = FileName(folder, lookupId);
            var taken = Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + ".taken");
            try
            {
                File.Move(file, taken);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            var transaction = transactionType == MessageQueueTransactionType.Automatic ? Transaction.Current : null;
            if (transaction == null)
            {
                File.Delete(taken);
            }
            else
            {
                transaction.EnlistVolatile(new FileWork(() => File.Delete(taken), () => File.Move(taken, file)), EnlistmentOptions.None);
            }

            return message;
        }

        /// <summary>
        /// Writes the message and puts it in the queue, when the ambient transaction commits (or
        /// at once without one).
        /// </summary>
        internal static void Put(string folder, Message message, MessageQueueTransactionType transactionType)
        {
            var written = Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + ".sending");
            using (var stream = new FileStream(written, FileMode.CreateNew, FileAccess.Write))
            {
                message.Write(stream);
            }

            Action publish = () =>
            {
                while (true)
                {
                    try
                    {
                        File.Move(written, FileName(folder, message.LookupId));
                        return;
                    }
                    catch (IOException) when (File.Exists(written) && File.Exists(FileName(folder, message.LookupId)))
                    {
                        // Another process took the same lookup id: rewrite with the next one.
                        message.LookupId = NextLookupId();
                        using (var stream = new FileStream(written, FileMode.Create, FileAccess.Write))
                        {
                            message.Write(stream);
                        }
                    }
                }
            };

            var transaction = transactionType == MessageQueueTransactionType.Automatic ? Transaction.Current : null;
            if (transaction == null)
            {
                publish();
            }
            else
            {
                transaction.EnlistVolatile(new FileWork(publish, () => File.Delete(written)), EnlistmentOptions.None);
            }
        }

        private sealed class FileWork : IEnlistmentNotification
        {
            private readonly Action commit;
            private readonly Action rollback;

            internal FileWork(Action commit, Action rollback)
            {
                this.commit = commit;
                this.rollback = rollback;
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                preparingEnlistment.Prepared();
            }

            public void Commit(Enlistment enlistment)
            {
                commit();
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                rollback();
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                enlistment.Done();
            }
        }
    }
}
