/*
 * Runs one agent module as a cancellable background task. It initializes the module, then
 * repeatedly peeks a message from the module's incoming queue and passes it to the interceptors or
 * to the module's handler. A message is removed only once it has been handled, and failures go to
 * the poison message handler. Receiving and the poison handler run side by side, and RunAsync
 * reacts to whichever ends first. The queue, router manager and poison handler are handed in and
 * disposed here, and an AppDomain assembly resolver is hooked for the host's lifetime.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using Agent.Messaging;
    using Agent.Messaging.Serialisation;
    using Configuration;
    using Routers;
    using Common.Messaging;
    using Common.Messaging.Msmq;
    using Common.Utils;

    public class ModuleHost : ComponentTask
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Pause before retrying a failed peek or remove. Both waits take the cancellation token,
        /// so a stop does not have to sit out the full 30 seconds.
        /// </summary>
        private static readonly TimeSpan retryDelay = TimeSpan.FromSeconds(30);

        private readonly ModuleContext context;
        private readonly ModuleName moduleName;
        private readonly IAgentModule agentModule;


        /// <summary>
        /// Maps assembly full names to loaded assemblies for ResolveAssembly. It is rebuilt
        /// whenever the number of loaded assemblies differs from its count, and it is guarded by
        /// assemblyLock because resolve events can arrive on any thread.
        /// </summary>
        private readonly Dictionary<string, Assembly> assemblyCache;
        private readonly object assemblyLock;
        private readonly IMessageQueueReceiver<MsmqMessageHandle> incomingQueue;
        /// <summary>
        /// Checked in list order before the module sees a message; the first one that claims a
        /// message stops the rest and the module from seeing it.
        /// </summary>
        private readonly List<IMessageInterceptor> interceptors;
        private readonly IPoisonMessageHandler poisonMessageHandler;
        private readonly IRouterManager routerManager;



        /// <summary>
        /// A null context, module, queue or poison handler throws ArgumentNullException, while null
        /// interceptors is treated as an empty list. The router manager is taken from the context
        /// without a null check.
        /// </summary>
        public ModuleHost(ModuleContext context,
            IAgentModule agentModule,
            IMessageQueueReceiver<MsmqMessageHandle> incomingQueue, 
            IEnumerable<IMessageInterceptor> interceptors,
            IPoisonMessageHandler poisonMessageHandler,
            CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            if (context == null) throw new ArgumentNullException("context");

            this.context = context;
            moduleName = context.ModuleName;

            if (agentModule == null) throw new ArgumentNullException("agentModule");
            this.agentModule = agentModule;
            
            if (incomingQueue == null) throw new ArgumentNullException("incomingQueue");
            this.incomingQueue = incomingQueue;

            this.routerManager = context.RouterManager;

            if (poisonMessageHandler == null) throw new ArgumentNullException("poisonMessageHandler");
            this.poisonMessageHandler = poisonMessageHandler;

            assemblyLock = new object();
            assemblyCache = new Dictionary<string, Assembly>();
            // Lets assembly loads that the runtime cannot place be answered from assemblies
            // already loaded in the domain; Dispose removes the handler again.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            this.interceptors = new List<IMessageInterceptor>();
            if (interceptors != null)
            {
                this.interceptors.AddRange(interceptors);
            }
        }        

        public ModuleContext Context
        {
            get { return context; }
        }

        public IAgentModule Module
        {
            get { return agentModule; }
        }

        #region Protected Methods

        /// <summary>
        /// Only the disposing path releases the module, queue, router manager and poison handler
        /// and unhooks the resolver. The module is disposed only if it implements IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            log.DebugFormat("Disposing {0} for '{1}'.", typeof(ModuleHost).Name, moduleName);

            // Dispose of base resources
            base.Dispose(disposing);

            if (disposing)
            {
                IDisposable disposable = agentModule as IDisposable;
                if (disposable != null)
                {
                    string name = disposable.GetType().Name;
                    log.DebugFormat("Disposing module {0}.", name);
                    disposable.Dispose();
                    log.DebugFormat("Disposed module {0}.", name);
                }

                incomingQueue.Dispose();
                routerManager.Dispose();
                poisonMessageHandler.Dispose();
                AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
            }

            log.DebugFormat("Disposed {0} for '{1}'.", typeof(ModuleHost).Name, moduleName);
        }

        /// <summary>
        /// Initializes the module before any message is read, so Handle never runs on an
        /// uninitialized module. It then awaits the first of the receive loop and the poison
        /// handler to finish. A fault rethrows that task's exception. A cancellation waits for the
        /// other task, so both have stopped before this task ends. Normal completion is raised as
        /// an error, because both loops are expected to run until cancelled.
        /// </summary>
        protected override async Task RunAsync()
        {
            log.DebugFormat("Initializing module '{0}'", agentModule.GetType().Name);
            agentModule.Initialize(Context);
            log.DebugFormat("Initialized module '{0}'", agentModule.GetType().Name);

            Task receiveTask = ReceiveAsync(CancellationToken);
            Task poisonHandlerTask = poisonMessageHandler.StartAsync(CancellationToken);            

            Task task = await Task.WhenAny(receiveTask, poisonHandlerTask);
            Task waitingForTask;
            if (receiveTask == task)
            {
                log.Info("Receive task has exited.");
                waitingForTask = poisonHandlerTask;
            }
            else
            {                
                log.InfoFormat("Poison handler task has exited.");
                waitingForTask = receiveTask;
            }

            log.InfoFormat("Receive task status: {0}", receiveTask.Status);
            log.InfoFormat("Poison handler task status: {0}", poisonHandlerTask.Status);
            log.InfoFormat("IsCancellationRequest: {0}", CancellationToken.IsCancellationRequested);

            switch (task.Status)
            {
                case TaskStatus.Faulted:
                    log.Error("Module host task faulted.", task.Exception);
                    await task;
                    break;
                case TaskStatus.Canceled:
                    log.Info("Module host task was cancelled, waiting for other task to complete.");
                    await waitingForTask;
                    break;
                case TaskStatus.RanToCompletion:
                    log.Error("Module host task");
                    throw new InvalidOperationException("Task exited prematurely");
                default:
                    throw new InvalidOperationException("Unknown task state: " + task.Status);
            }
        }
        
        #endregion
                       

        /// <summary>
        /// Returns true at the first interceptor that claims the message; with no interceptors,
        /// every message goes on to the module.
        /// </summary>
        private bool Intercept(IMessageEnvelope message)
        {
            foreach (IMessageInterceptor interceptor in interceptors)
            {
                bool isIntercepted = interceptor.Intercept(message);
                if (isIntercepted)
                {
                    log.DebugFormat("Message intercepted: {0}", message.Header.Identifier);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns true when the message was intercepted or handled, so the caller removes it from
        /// the queue. Returns false on any handling error, so the caller routes it to the poison
        /// handler. The envelope is disposed after Handle, but not when an interceptor takes it. An
        /// OperationCanceledException propagates only when this token was cancelled; one raised for
        /// any other reason counts as a failed message.
        /// </summary>
        private bool ProcessMessage(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            try
            {                
                if (Intercept(message))
                {
                    return true;
                }

                using (message)
                {
                    agentModule.Handle(message, cancellationToken);
                }

                return true;
            }
            catch (OperationCanceledException exception)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    log.Info("Processing of message cancelled.", exception);
                    throw;
                }

                log.Error("Error processing message from module queue.", exception);
            }            
            catch (Exception exception)
            {
                log.Error("Error processing message from module queue.", exception);
            }

            return false;
        }

        /// <summary>
        /// Runs peek, process, then remove, so a message stays on the queue until processing has
        /// ended and is peeked again if processing never finishes. Cancellation leaves the loop by
        /// exception, either from the awaited calls or from the final check, so the task ends as
        /// cancelled rather than completed.
        /// </summary>
        private async Task ReceiveAsync(CancellationToken cancellationToken)
        {
            log.DebugFormat("Starting receiving of messages for module '{0}'", agentModule.GetType().Name);
            try
            {
                while (!IsCancellationRequested)
                {
                    try
                    {
                        ReceiveResult<MessageEnvelope, MsmqMessageHandle> result;
                        result = await PeekMessage(cancellationToken);

                        bool isProcessed = ProcessMessage(result.Message, cancellationToken);
                        if (isProcessed)
                        {                            
                            // Removal comes before OnMessageProcessed, so the poison handler hears
                            // of a success only after the message has left the queue.
                            await RemoveMessage(result.MessageHandle, cancellationToken);
                            poisonMessageHandler.OnMessageProcessed(result.MessageHandle);
                        }
                        else
                        {
                            // A failed message is not removed by this loop; its handle is passed
                            // to the poison handler instead.
                            await poisonMessageHandler.HandleAsync(result.MessageHandle, cancellationToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        log.Info("Cancelled receiving of module messages.");
                        throw;
                    }
                }

                CancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                log.DebugFormat("Stopped receiving messages for module '{0}'", agentModule.GetType().Name);
            }
        }       

        /// <summary>
        /// True only for a non-null code equal to MessageNotFound; a null code counts as some other
        /// error.
        /// </summary>
        private static bool IsMessageNotFoundException(System.Messaging.MessageQueueErrorCode? errorCode)
        {
            return errorCode != null && errorCode.Value == System.Messaging.MessageQueueErrorCode.MessageNotFound;
        }


        /// <summary>
        /// Loops until a message is returned or cancellation throws. A message that raises
        /// PoisonedMessageException goes straight to the poison handler, and the peek is retried at
        /// once. Any other queue error waits retryDelay first. Exception types not caught here
        /// leave the loop.
        /// </summary>
        private async Task<ReceiveResult<MessageEnvelope, MsmqMessageHandle>> PeekMessage(CancellationToken cancellationToken)
        {
            while (true)
            {
                MsmqMessageHandle poisonMessageHandle = null;
                try
                {
                    ReceiveResult<MessageEnvelope, MsmqMessageHandle> result = await incomingQueue.PeekAsync<MessageEnvelope>(MessagePropertyFilter.All, cancellationToken);
                    return result;
                }
                catch (PoisonedMessageException<MsmqMessageHandle> exception)
                {
                    log.ErrorFormat("Peeked message is poisoned: {0}", exception);
                    poisonMessageHandle = exception.PoisonedMessageHandle;
                    // Move it to poison so that we don't loop
                }
                catch (MessageQueueException exception)
                {
                    log.Error("Error peeking from module queue.", exception);
                }

                if (poisonMessageHandle == null)
                {
                    log.InfoFormat("Waiting {0} before retrying peek.", retryDelay);
                    await Task.Delay(retryDelay, cancellationToken);
                }
                else
                {
                    // Passes false as the extra argument, unlike ReceiveAsync, which uses the
                    // overload without it.
                    await poisonMessageHandler.HandleAsync(poisonMessageHandle, false, cancellationToken);
                }

                poisonMessageHandle = null;
            }
        }
        
        /// <summary>
        /// Loops until TryRemove returns without a queue error. MessageNotFound counts as success
        /// because the peeked message is already gone. Other queue errors are logged and retried
        /// after retryDelay, and cancellation ends that wait.
        /// </summary>
        private async Task RemoveMessage(MsmqMessageHandle handle, CancellationToken cancellationToken)
        {
            while (true)
            {                
                try
                {
                    incomingQueue.TryRemove(handle);
                    break;
                }
                catch (MessageQueueException exception)
                {                    
                    if (IsMessageNotFoundException(exception.ErrorCode))
                    {
                        // Expected to be already removed
                        break;
                    }

                    log.Error("Error removing message from module queue.", exception);
                }
                
                log.InfoFormat("Waiting {0} before retrying remove.", retryDelay);
                await Task.Delay(retryDelay, cancellationToken);
            }
        }
                
        /// <summary>
        /// Looks up the requested name by full name in a cache of the domain's loaded assemblies.
        /// The cache is refilled only when the loaded count differs from its size; for example,
        /// with 40 cached and 41 now loaded, it is cleared and rebuilt from all 41. Returns null
        /// when there is no match, leaving the runtime to report the failure.
        /// </summary>
        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            lock (assemblyLock)
            {
                if (assemblies.Length != assemblyCache.Count)
                {
                    assemblyCache.Clear();                    
                    foreach (Assembly assembly in assemblies)
                    {
                        assemblyCache[assembly.FullName] = assembly;
                    }                    
                }

                Assembly candidate;
                if (assemblyCache.TryGetValue(args.Name, out candidate))
                {
                    return candidate;
                }

                log.Error("Failed to resolve Assembly: '" + (args?.Name ?? "Unknown") + "'. The requesting assmebly is: " + args?.RequestingAssembly?.FullName);
                return null;
            }
        }
    }
}
