/*
 * Disposable controller of one Windows service. It reports a ServiceControllerStatus, starts with
 * a command line, stops with cancellation, or kills the service.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Framework.ServiceProcess {
    public interface IServiceManager : IDisposable {
        ServiceControllerStatus Status { get; }
        void Kill();
        void Start(CommandLine commandLine, CancellationToken cancellationToken);
        void Stop(CancellationToken cancellationToken);
    }
}
