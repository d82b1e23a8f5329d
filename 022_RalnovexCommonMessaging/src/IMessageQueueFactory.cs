using System.Collections.Generic;

using System.Messaging;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Defines methods for managing message queues.
    /// </summary>

    /// <typeparam name="TMessageHandle">The type of message queue handle used.</typeparam>

    public interface IMessageQueueFactory<TMessageHandle>
    {
        /// <summary>
        /// Opens a <see cref="IMessageQueueReceiver{TMessageHandle}"/> for receiving from the queue
        /// specified by <paramref name="path"/>.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        /// <param name="formatter">The formatter to use for deserializing message bodies.</param>
        IMessageQueueReceiver<TMessageHandle> OpenReceiver(string path, IMessageFormatter formatter);

        /// <summary>
        /// Opens a <see cref="IMessageQueueSender"/> for sending to the queue
        /// specified by <paramref name="path"/>.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        /// <param name="formatter">The formatter to use for serializing message bodies.</param>
        IMessageQueueSender OpenSender(string path, IMessageFormatter formatter);

        /// <summary>
        /// Opens a <see cref="IMessageQueueAdministration"/> for administering the queue
        /// specified by <paramref name="path"/>.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        IMessageQueueAdministration OpenAdministration(string path);

        /// <summary>
        /// Creates the queue referenced by <paramref name="path"/> with the access-control list <paramref name="dacl"/>.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        /// <param name="label">Optional. A label for the queue.</param>
        /// <param name="maxQueueSize">Optional. The maximum size of the queue in bytes.</param>
        /// <param name="dacl">Optional. The access-control entries defining permissions for the queue.</param>
        /// <exception cref="System.Messaging.MessageQueueException"></exception>
        void CreateQueue(string path, string label = null, long? maxQueueSize = null, IEnumerable<AccessControlEntry> dacl = null);

        /// <summary>
        /// Returns true if deleting the message queue specified by <paramref name="path"/> was successful.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        bool DeleteQueue(string path);

        /// <summary>
        /// Removes every message currently in the queue specified by <paramref name="path"/>.
        /// </summary>
        /// <param name="path">Path to the message queue.</param>
        /// <param name="purgeSubqueues">If true, recursively purges all subqueues.</param>
        void PurgeQueue(string path, bool purgeSubqueues = false);
    }
}
