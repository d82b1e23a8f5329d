using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Ralnovex.Common.Messaging.Msmq.Native;
using Microsoft.Win32;

namespace Ralnovex.Common.Messaging.Msmq
{
    public sealed class MsmqFactory : IMessageQueueFactory<MsmqMessageHandle>
    {
        public const int MaxSubqueueNameLength = 31;

        public const int MaxQueueNameLength = 63;

        public const int MaxComputerNameLength = 256;

        private const int MaxGuidStringLength = 36;

        private const int MaxInt32StringLength = 11;

        /// <summary>
        /// 36 + 1 + 11 = 48 characters.
        /// </summary>
        public const int MaxMessageIdLength = MaxGuidStringLength + 1 + MaxInt32StringLength; // guid\lookup_id

        /// <summary>
        /// 36 + 1 + 1 = 38 characters, a GUID plus a one-digit lookup id.
        /// </summary>
        public const int MinMessageIdLength = MaxGuidStringLength + 1 + 1; // guid\digit

        public const int MaxMessageLabelLength = 249;

        public const int MaxMessageQueueLabelLength = 123;

        public const int MaxPathLength = 320;

        public const int MaxBodyLength = Int32.MaxValue;

        /// <summary>
        /// The version is null when mqrt.dll can't be loaded, the registry key or CurrentBuild
        /// value is missing, or CurrentBuild does not parse. Lazy caches it for the process
        /// lifetime, so an install made after the first read is not seen.
        /// </summary>
        private static readonly Lazy<Version> msmqVersion = new Lazy<Version>(() =>
        {
            if (MsmqExtensions.IsMsmqInstalled())
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSMQ\Parameters"))
                {
                    if (key != null)
                    {
                        string currentBuild = key.GetValue("CurrentBuild") as string;
                        if (currentBuild != null)
                        {
                            Version version;
                            Version.TryParse(currentBuild, out version);
                            return version;
                        }
                    }
                }
            }
            return null;
        });

        /// <summary>
        /// Created once, thread-safely, with the default administrators-only DACL and compression
        /// enabled.
        /// </summary>
        private static readonly Lazy<MsmqFactory> @default = new Lazy<MsmqFactory>(() => OpenFactory(), LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly bool enableCompression;

        private readonly MessageQueueAccessControlList defaultDacl;

        /// <summary>
        /// Determines whether MSMQ is installed.
        /// </summary>
        /// <returns>
        /// <c>true</c> if MSMQ is installed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMsmqInstalled
        {
            // Comes from the cached version lookup, so it can be stale. IsMsmqRunning queries the
            // service controller on every call.
            get
            {
                return MsmqVersion != null;
            }
        }

        /// <summary>
        /// Determines whether MSMQ process is running.
        /// </summary>
        /// <returns>
        /// <c>true</c> if MSMQ is running; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMsmqRunning
        {
            get
            {
                // Enumerates all services on each call and looks up the one named "MSMQ".
                var msmq = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "MSMQ");
                return msmq != null && msmq.Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// Gets the MSMQ version.
        /// </summary>
        /// <returns>Object instance of System.Version class.</returns>
        public static Version MsmqVersion
        {
            get
            {
                return msmqVersion.Value;
            }
        }

        /// <summary>
        /// Gets the default message queue factory.
        /// </summary>
        /// <value>
        /// The default message queue factory.
        /// </value>
        public static MsmqFactory Default
        {
            get
            {
                return @default.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsmqFactory"/> class.
        /// </summary>
        /// <param name="defaultDacl">The DACL.</param>
        /// <param name="enableCompression">if set to <c>true</c> [enable compression].</param>
        internal MsmqFactory(IEnumerable<AccessControlEntry> defaultDacl, bool enableCompression = true)
        {
            this.enableCompression = enableCompression;

            // A null DACL falls back to administrators with full control. A supplied one is
            // cloned, so the caller can't change it afterwards.
            this.defaultDacl = defaultDacl == null ? CreateDefaultAccessControlList() : new MessageQueueAccessControlList(defaultDacl);
        }

        /// <summary>
        /// Creates the default DACL.
        /// </summary>
        public static MessageQueueAccessControlList CreateDefaultAccessControlList()
        {
            // Built from the well-known SID, so the account name resolves under any OS display
            // language.
            Trustee administratorsTrustee = new Trustee(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)).Value);
            MessageQueueAccessControlList dacl = new MessageQueueAccessControlList
            {
                new MessageQueueAccessControlEntry(administratorsTrustee,
                    MessageQueueAccessRights.FullControl, AccessControlEntryType.Allow)
            };
            return dacl;
        }

        /// <summary>
        /// Gets an instance of the message queue factory class.
        /// </summary>
        /// <param name="defaultDacl">The DACL.</param>
        /// <param name="enableCompression">if set to <c>true</c> [enable compression].</param>
        /// <returns>Instance of <see cref="MsmqFactory"/></returns>
        public static MsmqFactory OpenFactory(IEnumerable<AccessControlEntry> defaultDacl = null, bool enableCompression = true)
        {
            return new MsmqFactory(defaultDacl, enableCompression);
        }

        /// <summary>
        /// Opens an input queue to receive messages.
        /// </summary>
        /// <param name="path">Path of the queue.</param>
        /// <param name="formatter">Message formatter for writing message body.</param>
        /// <returns>Instance of <see cref="IMessageQueueReceiver{MsmqMessageHandle}"/></returns>
        public IMessageQueueReceiver<MsmqMessageHandle> OpenReceiver(string path, IMessageFormatter formatter)
        {
            return Open(path, QueueAccessMode.Receive, formatter);
        }

        /// <summary>
        /// Opens a subqueue to receive messages.
        /// </summary>
        /// <param name="receiver"></param>
        /// <param name="subqueueName">Short name of the subqueue.</param>
        /// <param name="formatter">Message formatter for writing message body.</param>
        /// <returns>Instance of <see cref="IMessageQueueReceiver{MsmqMessageHandle}"/></returns>
        public static IMessageQueueReceiver<MsmqMessageHandle> OpenSubqueueReceiver(IMessageQueueReceiver<MsmqMessageHandle> receiver, string subqueueName, IMessageFormatter formatter = null)
        {
            if (receiver == null)
                throw new ArgumentNullException("receiver");

            if (subqueueName == null)
                throw new ArgumentNullException("subqueueName");

            // Only receivers created by this library can be used. The subqueue is opened through
            // the receiver's own factory, and the receiver's formatter is used when none is given.
            MicrosoftMessageQueuing queue = receiver as MicrosoftMessageQueuing;

            if (queue == null)
                throw new ArgumentException("Not an MSMQ queue.", "receiver");

            return queue.Factory.Open(queue.GetSubqueuePath(subqueueName), QueueAccessMode.Receive, formatter ?? queue.Formatter);
        }

        /// <summary>
        /// Opens an output queue to send messages.
        /// </summary>
        /// <param name="path">Path of the queue.</param>
        /// <param name="formatter">Message formatter for writing message body.</param>
        /// <returns>Instance of <see cref="IMessageQueueSender"/></returns>
        public IMessageQueueSender OpenSender(string path, IMessageFormatter formatter)
        {
            return Open(path, QueueAccessMode.Send, formatter);
        }

        /// <summary>
        /// Opens an resource administration interface for a queue.
        /// </summary>
        /// <param name="path">Path of the queue.</param>
        /// <returns>Instance of <see cref="IMessageQueueAdministration"/></returns>
        public IMessageQueueAdministration OpenAdministration(string path)
        {
            return Open(path, QueueAccessMode.ReceiveAndAdmin, MessageFormatters.None);
        }

        /// <summary>
        /// Creates a new queue at the specified path.
        /// </summary>
        public void CreateQueue(string path, string label = null, long? maxQueueSize = null, IEnumerable<AccessControlEntry> dacl = null)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            else if(label != null && label.Length > MaxMessageQueueLabelLength)
                throw new ArgumentOutOfRangeException("label", "Message queue label too long.");
            else if (maxQueueSize.HasValue && (maxQueueSize.Value <= 0L || maxQueueSize.Value > MessageQueue.InfiniteQueueSize))
                throw new ArgumentOutOfRangeException("maxQueueSize", maxQueueSize.Value, "Max queue size must be greater than zero but not greater than " + MessageQueue.InfiniteQueueSize);
            // A list that is already an AccessControlList is used as given; other sequences are
            // wrapped without cloning.
            AccessControlList AccessControlList = dacl != null ? dacl as AccessControlList ?? new MessageQueueAccessControlList(dacl, false) : defaultDacl;

            try
            {
                // Always creates a transactional queue.
                using (MessageQueue messageQueue = MessageQueue.Create(path, true))
                {
                    try
                    {
                        // When no label is given, the path is used, cut to 123 characters. For
                        // example, a 200-character path gives its first 123.
                        messageQueue.Label = label ?? (path.Length > MaxMessageQueueLabelLength ? path.Substring(0, MaxMessageQueueLabelLength) : path);
                        messageQueue.MaximumQueueSize = maxQueueSize == null ? MessageQueue.InfiniteQueueSize : maxQueueSize.Value;
                        // An empty DACL skips SetPermissions, so the queue keeps MSMQ's default
                        // permissions.
                        if (AccessControlList.Count > 0)
                            messageQueue.SetPermissions(AccessControlList);
                    }
                    catch (System.Messaging.MessageQueueException ex1)
                    {
                        try
                        {
                            // A queue whose setup failed is deleted, so no partly configured queue
                            // is left behind. QueueNotFound during this cleanup is ignored.
                            MessageQueue.Delete(path);
                        }
                        catch (System.Messaging.MessageQueueException ex2)
                        {
                            if (ex2.MessageQueueErrorCode != MessageQueueErrorCode.QueueNotFound)
                                throw new MessageQueueException("Could not create the queue : " + path, new AggregateException(ex1, ex2));
                        }
                        throw new MessageQueueException("Could not create the queue : " + path, ex1);
                    }
                }
            }
            catch (System.Messaging.MessageQueueException ex)
            {
                // Exceptions thrown by the inner handler are this library's MessageQueueException,
                // not System.Messaging's, so this handler doesn't wrap them a second time.
                throw new MessageQueueException("Could not create queue : " + path, ex);
            }
        }

        /// <summary>
        /// Deletes the queue with the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Returns <c>true</c> if and only if queue is actually deleted.</returns>
        public bool DeleteQueue(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            try
            {
                using (MicrosoftMessageQueuing queue = Open(path, QueueAccessMode.ReceiveAndAdmin, MessageFormatters.None))
                {
                    queue.Delete();
                }
                return true;
            }
            catch (System.Messaging.MessageQueueException qe)
            {
                // A missing queue returns false instead of throwing.
                if (qe.MessageQueueErrorCode != MessageQueueErrorCode.QueueNotFound)
                    throw new MessageQueueException("Could not delete queue : " + path, qe);
            }
            return false;
        }

        public void PurgeQueue(string path, bool purgeSubqueues = false)
        {
            using (MicrosoftMessageQueuing queue = Open(path, QueueAccessMode.SendAndReceive, MessageFormatters.None))
            {
                // The check runs after the queue is opened, so a subqueue path fails only once the
                // open has succeeded.
                if (queue.IsSubqueue && purgeSubqueues)
                    throw new ArgumentException("Must specify a queue path to purge sub-queues.");

                queue.Purge();

                if (purgeSubqueues)
                {
                    foreach (string name in queue.GetSubqueueNames())
                    {
                        // Only one level is purged: each subqueue is purged with purgeSubqueues
                        // set to false.
                        PurgeQueue(queue.GetSubqueuePath(name), false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the client for accessing message queue.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="accessMode">The access mode.</param>
        /// <param name="formatter">The formatter.</param>
        /// <returns>Instance of <see cref="MicrosoftMessageQueuing"/>.</returns>
        private MicrosoftMessageQueuing Open(string path, QueueAccessMode accessMode, IMessageFormatter formatter)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsMsmqInstalled)
                throw new InvalidOperationException("MSMQ not installed.");

            // Every open requires MSMQ 4 or later.
            if(MsmqVersion.Major < 4)
                throw new PlatformNotSupportedException("MSMQ version " + MsmqVersion.Major + " not supported.");

            return new MicrosoftMessageQueuing(path, accessMode, formatter, new GzipCompressor(), this, enableCompression);
        }

        public static string GetRandomPrivatePath()
        {
            // "N" gives 32 hex digits with no hyphens, so the path is 43 characters long.
            return ".\\private$\\" + Guid.NewGuid().ToString("N");
        }
    }
}
