/*
 * Describes a disposable controller for one Windows service with the members of
 * System.ServiceProcess.ServiceController. It holds the service, display and machine names. It
 * reports what the service supports and its type, handle and status. It also starts the service
 * with or without arguments, stops it, refreshes it, and waits for a wanted status within a
 * timeout.
 */
using System;

using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Ralnovex.Common.Utils.Adapters.ServiceProcess
{
    public interface IServiceController : IDisposable
    {
        bool CanPauseAndContinue { get; }

        bool CanShutdown { get; }

        bool CanStop { get; }

        string DisplayName { get; set; }

        string MachineName { get; set; }

        SafeHandle ServiceHandle { get; }

        string ServiceName { get; set; }

        ServiceType ServiceType { get; }

        ServiceControllerStatus Status { get; }

        void Close();

        void Refresh();

        void Start();

        void Start(string[] args);

        void Stop();

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);
    }
}
