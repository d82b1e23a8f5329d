// Stand-in for System.ServiceProcess.ServiceController (Linux has no Windows service manager). A
// service is what the installer recorded under HKLM\SYSTEM\CurrentControlSet\Services\<name> in
// Mono's registry (see ServiceRegistry and ServiceInstaller). Start runs "mono <ImagePath> <args>"
// in a session of its own (setsid), in the folder /; Stop sends that process SIGTERM, which the hosted ServiceBase answers
// with OnStop. Status is what the hosting process last recorded, or Stopped once it has gone.
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix.Native;

namespace System.ServiceProcess
{
    public enum ServiceType
    {
        KernelDriver = 1,
        FileSystemDriver = 2,
        Adapter = 4,
        RecognizerDriver = 8,
        Win32OwnProcess = 16,
        Win32ShareProcess = 32,
        InteractiveProcess = 256,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }

    public class ServiceController : Component
    {
        /// <summary>
        /// The environment variable that gives a started service the name it was started under.
        /// </summary>
        internal const string StartedAsVariable = "STANDIN_SERVICE_NAME";

        private string displayName;
        private Process startedProcess;
        private int stoppedProcessId;

        public ServiceController()
        {
            MachineName = ".";
        }

        public ServiceController(string name)
            : this()
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public string MachineName { get; set; }

        public string DisplayName
        {
            get { return displayName ?? ReadValue("DisplayName") as string ?? ServiceName; }
            set { displayName = value; }
        }

        public bool CanStop => Status == ServiceControllerStatus.Running;

        public bool CanShutdown => true;

        public bool CanPauseAndContinue => false;

        public ServiceType ServiceType => ServiceType.Win32OwnProcess;

        public SafeHandle ServiceHandle => throw new NotSupportedException("There is no service manager handle here.");

        /// <summary>
        /// Throws InvalidOperationException when no service of that name is installed. Only the
        /// hosting process writes the service's state (Mono's registry does not merge writes from
        /// several processes), so a start or stop this controller asked for shows as pending until
        /// the host records the outcome or its process ends.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (var key = OpenInstalled())
                {
                    var state = key.GetValue("State") is int value ? (ServiceControllerStatus)value : ServiceControllerStatus.Stopped;
                    var processId = key.GetValue("ProcessId") is int id ? id : 0;
                    if (state != ServiceControllerStatus.Stopped && !IsAlive(processId))
                    {
                        state = ServiceControllerStatus.Stopped;
                    }

                    if (startedProcess != null && IsAlive(startedProcess.Id) && state == ServiceControllerStatus.Stopped)
                    {
                        return ServiceControllerStatus.StartPending;
                    }

                    if (stoppedProcessId != 0 && IsAlive(stoppedProcessId) && state != ServiceControllerStatus.Stopped)
                    {
                        return ServiceControllerStatus.StopPending;
                    }

                    return state;
                }
            }
        }

        public static ServiceController[] GetServices()
        {
            return GetServices(".");
        }

        public static ServiceController[] GetServices(string machineName)
        {
            return ServiceRegistry.ServiceNames().Select(name => new ServiceController(name) { MachineName = machineName }).ToArray();
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            Start(new string[0]);
        }

        public void Start(string[] args)
        {
            string imagePath;
            using (var key = OpenInstalled())
            {
                imagePath = key.GetValue("ImagePath") as string;
            }

            if (string.IsNullOrEmpty(imagePath))
            {
                throw new InvalidOperationException("Service " + ServiceName + " has no ImagePath.");
            }

            if (Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("An instance of the service is already running: " + ServiceName);
            }

            // setsid runs the service in a session of its own, as the service manager would, and
            // stays its parent to reap it when it ends, whatever becomes of this process. It runs in
            // a fixed folder, not the caller's, which an update may delete.
            var arguments = new List<string> { "--fork", "--wait", "mono", Quote(imagePath) };
            arguments.AddRange((args ?? new string[0]).Select(Quote));
            var start = new ProcessStartInfo("setsid", string.Join(" ", arguments)) { UseShellExecute = false, WorkingDirectory = "/" };
            start.EnvironmentVariables[StartedAsVariable] = ServiceName;
            startedProcess = Process.Start(start);
            stoppedProcessId = 0;
        }

        public void Stop()
        {
            using (var key = OpenInstalled())
            {
                var processId = key.GetValue("ProcessId") is int id ? id : 0;
                if (!IsAlive(processId))
                {
                    throw new InvalidOperationException("The service is not running: " + ServiceName);
                }

                stoppedProcessId = processId;
                startedProcess = null;
                Syscall.kill(processId, Signum.SIGTERM);
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var deadline = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }

                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        private RegistryKey OpenInstalled()
        {
            return ServiceRegistry.Open(ServiceName ?? string.Empty, false)
                   ?? throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
        }

        private object ReadValue(string name)
        {
            using (var key = ServiceRegistry.Open(ServiceName ?? string.Empty, false))
            {
                return key?.GetValue(name);
            }
        }

        private static bool IsAlive(int processId)
        {
            return processId > 0 && Syscall.kill(processId, 0) == 0;
        }

        private static string Quote(string argument)
        {
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
