/*
 * Holds one batch of logging events with a countdown of send attempts that starts at
 * MaximumNumberSendRetries; Interlocked.Decrement keeps the count consistent when several threads
 * decrement the same container.
 */
using log4net.Core;
using System.Threading;

namespace Ralnovex.Log4Net.HttpLogAppender.Dto
{
    public class QueueLogMessageContainer
    {
        private int retryCount;
        
        internal const int MaximumNumberSendRetries = 3;
        public QueueLogMessageContainer()
        {
            retryCount = MaximumNumberSendRetries;
        }

        public QueueLogMessageContainer(LoggingEvent[] events) : this()
        {
            LogEvents = events;
        }

        public int SendRetriesLeftCount => retryCount;

        /// <summary>
        /// Traced from 3: the first call leaves 2 and returns false, the second leaves 1 and
        /// returns false, and the third leaves 0 and returns true.
        /// </summary>
        public bool DecrementSendCount()
        {
            Interlocked.Decrement(ref retryCount);
            return IsSendCountExhausted;
        }

        public bool IsSendCountExhausted => SendRetriesLeftCount <= 0;

        public LoggingEvent[] LogEvents { get; private set; }
    }
}
