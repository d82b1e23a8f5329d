using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Base of every service program. Run hands the service to the service manager, or, when the
    /// program is started interactively, starts it in the console and stops it on Ctrl+C.
    /// </summary>
    public abstract class WindowsService : ServiceBase
    {
        protected WindowsService()
        {
            CanShutdown = true;
        }

        protected bool IsConsoleHosted { get; private set; }

        public static void Run<T>()
            where T : WindowsService, new()
        {
            using (var service = new T())
            {
                Run(service);
            }
        }

        public static void Run(WindowsService service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            if (Environment.UserInteractive)
            {
                service.RunInConsole();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }

        protected override void OnStart(string[] args)
        {
            StartService(args);
        }

        protected override void OnStop()
        {
            StopService();
        }

        protected override void OnShutdown()
        {
            ShutdownService();
        }

        protected virtual void StartService(string[] args)
        {
        }

        protected virtual void StopService()
        {
        }

        /// <summary>
        /// Called when the machine shuts down. It does not stop the service itself: an override
        /// calls StopService when it needs to.
        /// </summary>
        protected virtual void ShutdownService()
        {
        }

        private void RunInConsole()
        {
            IsConsoleHosted = true;
            using (var stopRequested = new ManualResetEventSlim())
            {
                ConsoleCancelEventHandler onCancel = (sender, e) =>
                {
                    e.Cancel = true;
                    stopRequested.Set();
                };
                Console.CancelKeyPress += onCancel;
                try
                {
                    StartService(Environment.GetCommandLineArgs().Skip(1).ToArray());
                    Console.WriteLine("{0} is running. Press Ctrl+C to stop.", ServiceName);
                    stopRequested.Wait();
                    StopService();
                }
                finally
                {
                    Console.CancelKeyPress -= onCancel;
                }
            }
        }
    }
}
