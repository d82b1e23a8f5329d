// Stand-in for System.ServiceProcess.ServiceBase (Linux has no Windows service manager). Run hosts
// the services in the current process: OnStart with the process's arguments, then OnStop when the
// process gets SIGTERM or Ctrl+C, or when a service calls Stop. While it runs, the service's state
// and process id are recorded in the registry (see ServiceRegistry).
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        public const int MaxNameLength = 80;

        private static readonly ManualResetEventSlim stopRequested = new ManualResetEventSlim();
        private int stopped;

        public ServiceBase()
        {
            CanStop = true;
            AutoLog = true;
        }

        public string ServiceName { get; set; }

        public bool AutoLog { get; set; }

        public bool CanStop { get; set; }

        public bool CanShutdown { get; set; }

        public bool CanPauseAndContinue { get; set; }

        public int ExitCode { get; set; }

        /// <summary>
        /// Nothing here times a stopping service out, so there is no time to ask for.
        /// </summary>
        public void RequestAdditionalTime(int milliseconds)
        {
        }

        public void Stop()
        {
            if (Interlocked.Exchange(ref stopped, 1) == 1)
            {
                return;
            }

            ServiceRegistry.SetState(ServiceName, ServiceControllerStatus.StopPending, Process.GetCurrentProcess().Id);
            try
            {
                OnStop();
            }
            finally
            {
                ServiceRegistry.SetState(ServiceName, ServiceControllerStatus.Stopped, 0);
                stopRequested.Set();
            }
        }

        public static void Run(ServiceBase service)
        {
            Run(new[] { service });
        }

        public static void Run(ServiceBase[] services)
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var processId = Process.GetCurrentProcess().Id;
            // The service manager knows an own-process service by the name it started it under
            // (see ServiceController.Start), whatever name the program gives it.
            var startedAs = Environment.GetEnvironmentVariable(ServiceController.StartedAsVariable);
            if (services.Length == 1 && !string.IsNullOrEmpty(startedAs))
            {
                services[0].ServiceName = startedAs;
            }

            foreach (var service in services)
            {
                ServiceRegistry.SetState(service.ServiceName, ServiceControllerStatus.StartPending, processId);
                try
                {
                    service.OnStart(args);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Service {0} failed to start: {1}", service.ServiceName, ex);
                    ServiceRegistry.SetState(service.ServiceName, ServiceControllerStatus.Stopped, 0);
                    Environment.ExitCode = 1;
                    return;
                }

                ServiceRegistry.SetState(service.ServiceName, ServiceControllerStatus.Running, processId);
            }

            var signals = new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) };
            while (!stopRequested.IsSet && UnixSignal.WaitAny(signals, 500) == 500)
            {
            }

            foreach (var service in services)
            {
                service.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnShutdown()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnContinue()
        {
        }
    }
}
