/*
 * Moves messages that failed processing between an incoming, a retry and a poison queue. A failed
 * message is either moved to the retry queue with a due time recorded, or sent straight to the
 * poison queue. StartAsync runs an endless loop that waits on the retry queue and walks through
 * it. Each due message goes back to the incoming queue while attempts remain, and goes to the
 * poison queue once its count passes PoisonMessageAttempts (-1 means no limit). The state shared
 * by these paths is a concurrent dictionary of per-message records keyed by message id. StartAsync
 * may run only once per instance.
 */
using System;
using System.Collections.Concurrent;
using System.Messaging;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;
using log4net;
using MessageQueueException = Ralnovex.Common.Messaging.MessageQueueException;
using MessagePropertyFilter = Ralnovex.Common.Messaging.MessagePropertyFilter;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class PoisonMessageHandler : IPoisonMessageHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IMessageQueueReceiver<MsmqMessageHandle> incomingQueue;
        /// <summary>
        /// Tracks each message's retry count and earliest retry time across passes. Entries are
        /// removed when a message succeeds or is poisoned.
        /// </summary>
        private readonly ConcurrentDictionary<string, PoisonedMessageRecord> poisonMessages;
        private readonly IMessageQueueReceiver<MsmqMessageHandle> poisonQueue;
        private readonly IMessageQueueReceiver<MsmqMessageHandle> retryQueue;
        private readonly QueueConfigurationSection settings;
        private bool disposed;
        private bool started;

        public PoisonMessageHandler(QueueConfigurationSection settings, IMessageQueueReceiver<MsmqMessageHandle> incomingQueue, IMessageQueueReceiver<MsmqMessageHandle> retryQueue, IMessageQueueReceiver<MsmqMessageHandle> poisonQueue)
        {
            poisonMessages = new ConcurrentDictionary<string, PoisonedMessageRecord>();
            this.settings = settings ?? throw new ArgumentNullException("settings");
            this.incomingQueue = incomingQueue ?? throw new ArgumentNullException("incomingQueue");
            this.retryQueue = retryQueue ?? throw new ArgumentNullException("retryQueue");
            this.poisonQueue = poisonQueue ?? throw new ArgumentNullException("poisonQueue");
        }

        /// <summary>
        /// Dropping the record means a later failure of the same message starts again from a count
        /// of zero.
        /// </summary>
        public void OnMessageProcessed(MsmqMessageHandle handle)
        {
            if (handle == null) throw new ArgumentNullException("handle");
            CheckDisposed();
            RemoveRecord(handle.Id);
        }

        public Task HandleAsync(MsmqMessageHandle handle, CancellationToken cancellationToken)
        {
            CheckDisposed();
            // Failures reported through this overload are always retried, never poisoned directly.
            return HandleAsync(handle, true, cancellationToken);
        }

        public async Task HandleAsync(MsmqMessageHandle handle, bool retry, CancellationToken cancellationToken)
        {
            CheckDisposed();
            if (retry)
            {
                // The record and its due time are written before the move, so the retry loop
                // cannot see the message without a due time.
                AddRecord(handle.Id);
                await MoveMessageAsync(handle, incomingQueue, retryQueue, cancellationToken);
            }
            else
            {
                // A message sent straight to the poison queue has its record removed first, so no
                // stale count is left behind.
                OnMessageProcessed(handle);
                await MoveMessageAsync(handle, incomingQueue, poisonQueue, cancellationToken);
            }
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            CheckDisposed();
            if (started) throw new InvalidOperationException("The poison message handler has already been started.");
            started = true;

            log.Debug("Starting processing of poisoned messages");
            try
            {
                while (true)
                {
                    try
                    {
                        await MoveMessagesAsync(cancellationToken);
                        // After each pass the loop goes back to waiting on the retry queue.
                        continue;
                    }
                    catch (OperationCanceledException ex)
                    {
                        // A cancellation that did not come from this loop's token is logged as an
                        // error and followed by the usual error delay.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            log.Info("Cancelled processing of poisoned messages.");
                            throw;
                        }
                        log.Error("Problem processing poison message 'retry' queue.", ex);
                    }
                    catch (MessageQueueException ex)
                    {
                        // MessageNotFound, for example when a message is gone between peek and
                        // move, restarts the pass at once with no delay.
                        if (ex.ErrorCode != null && ex.ErrorCode.Value == MessageQueueErrorCode.MessageNotFound)
                        {
                            continue;
                        }
                        log.Error("Problem moving messages from 'retry' queue.", ex);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Problem processing poison message 'retry' queue.", ex);
                    }
                    log.InfoFormat("Waiting {0} before retrying 'retry' queue.", settings.QueueErrorInterval);
                    // Cancelling during this delay throws out of the loop, which ends StartAsync.
                    await Task.Delay(settings.QueueErrorInterval, cancellationToken);
                }
            }
            finally
            {
                log.Debug("Stopped processing poisoned message.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private async Task MoveMessagesAsync(CancellationToken cancellationToken)
        {
            await retryQueue.WaitAsync(cancellationToken);

            IMessageEnumerator<MsmqMessageHandle> enumerator = retryQueue.GetMessageQueueEnumerator(MessagePropertyFilter.None);
            // An empty retry queue ends the pass at once.
            if (!enumerator.MoveNext()) return;
            try
            {
                while (true)
                {
                    ReceiveResult<MsmqMessageHandle, MsmqMessageHandle> peeked = enumerator.PeekCurrent<MsmqMessageHandle>();
                    string identifier = peeked.MessageHandle.Id;
                    PoisonedMessageRecord record = poisonMessages.GetOrAdd(identifier, id => new PoisonedMessageRecord());
                    // The count goes up each time a pass sees the message. With
                    // PoisonMessageAttempts = 3, sightings 1 to 3 go back to the incoming queue
                    // and the 4th goes to the poison queue.
                    record.Count++;
                    if (settings.PoisonMessageAttempts == -1 || record.Count <= settings.PoisonMessageAttempts)
                    {
                        // Waits until this message's due time. Because this wait happens in the
                        // middle of the walk, it also holds back every message after it in the
                        // queue.
                        await record.WaitAsync(cancellationToken);
                        try
                        {
                            log.DebugFormat("Reattempting processing of message {0}. Attempt #{1}", identifier, record.Count);
                            enumerator.MoveCurrentTo(incomingQueue);
                        }
                        catch (Exception)
                        {
                            // A failed move does not count as an attempt.
                            record.Count--;
                            throw;
                        }
                    }
                    else
                    {
                        log.ErrorFormat("Message  {0} could not be processed after {1} attempts. Moving to poisoned queue.", identifier, settings.PoisonMessageAttempts);
                        enumerator.MoveCurrentTo(poisonQueue);
                        RemoveRecord(identifier);
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (InvalidOperationException)
            {
                log.Debug("Reached end of retry queue.");
            }
        }

        private void AddRecord(string identifier)
        {
            PoisonedMessageRecord record = poisonMessages.GetOrAdd(identifier, id => new PoisonedMessageRecord());
            // Each failure pushes the due time forward. With an interval of 30 s, a failure at
            // time t makes the message due at t + 30 s.
            record.RetryDate = DateTime.UtcNow.Add(settings.PoisonMessageInterval);
        }

        /// <summary>
        /// Keeps retrying the transactional move until it succeeds or the message is gone, waiting
        /// QueueErrorInterval after each other failure. The token is observed only during that
        /// delay.
        /// </summary>
        private async Task MoveMessageAsync(MsmqMessageHandle handle, IMessageQueueReceiver<MsmqMessageHandle> sourceQueue, IMessageQueueReceiver<MsmqMessageHandle> destinationQueue, CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    using (var scope = new TransactionScope(TransactionScopeOption.Required))
                    {
                        sourceQueue.MoveTo(handle, destinationQueue);
                        // Complete must come before the break. Leaving the using block without it
                        // rolls the move back.
                        scope.Complete();
                        break;
                    }
                }
                catch (MessageQueueException ex)
                {
                    if (ex.ErrorCode != null)
                    {
                        if (ex.ErrorCode.Value == MessageQueueErrorCode.MessageNotFound)
                        {
                            // MessageNotFound counts as done, because the message is no longer in
                            // the source queue.
                            break;
                        }
                    }
                    log.Error("Error with queue moving message.", ex);
                }
                catch (Exception ex)
                {
                    log.Error("Error moving message.", ex);
                }
                await Task.Delay(settings.QueueErrorInterval, cancellationToken);
            }
        }

        private void RemoveRecord(string identifier)
        {
            PoisonedMessageRecord record;
            // TryRemove ignores ids that have no record, so repeated or unknown removals are
            // harmless.
            poisonMessages.TryRemove(identifier, out record);
        }

        private sealed class PoisonedMessageRecord
        {
            public DateTime RetryDate { get; set; }
            public int Count { get; set; }

            public async Task WaitAsync(CancellationToken cancellationToken)
            {
                // A record created by the retry loop without AddRecord has a default RetryDate far
                // in the past. Its waitFor is negative, so it does not wait.
                TimeSpan waitFor = RetryDate.Subtract(DateTime.UtcNow);
                if (waitFor > TimeSpan.Zero)
                {
                    log.DebugFormat("Waiting until {0} before handling poison message.", RetryDate);
                    await Task.Delay(waitFor, cancellationToken);
                }
            }
        }

        private void CheckDisposed()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// A second Dispose call does nothing. Disposal also disposes all three queues, which this
        /// handler takes ownership of.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    incomingQueue.Dispose();
                    retryQueue.Dispose();
                    poisonQueue.Dispose();
                    poisonMessages.Clear();
                }
                disposed = true;
            }
        }
    }
}
