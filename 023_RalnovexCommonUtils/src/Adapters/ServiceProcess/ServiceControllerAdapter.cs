/*
 * Wraps a System.ServiceProcess.ServiceController behind IServiceController. Every property and
 * method forwards to the wrapped controller. The adapter owns that controller: Close and Dispose
 * release it, and after that it must not be used. Status is read from the framework controller,
 * which holds the value until Refresh is called, so a caller that polls should call Refresh before
 * reading Status.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.ServiceProcess;
// ReSharper disable once CheckNamespace

namespace Ralnovex.Common.Utils.Adapters.ServiceProcess
{
    [ExcludeFromCodeCoverage]
    public sealed class ServiceControllerAdapter : IServiceController
    {
        private readonly ServiceController controller;
        /// <summary>
        /// A null controller is rejected here, so all the forwarding members can skip null checks.
        /// </summary>
        public ServiceControllerAdapter(ServiceController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            this.controller = controller;
        }

        public bool CanPauseAndContinue => controller.CanPauseAndContinue;

        public bool CanShutdown => controller.CanShutdown;

        public bool CanStop => controller.CanStop;

        public string DisplayName
        {
            get => controller.DisplayName;
            // Writes change which service or machine the wrapped controller points at, not the
            // service itself.
            set => controller.DisplayName = value;
        }

        public string MachineName
        {
            get => controller.MachineName;
            set => controller.MachineName = value;
        }

        /// <summary>
        /// Handle of the service held by the wrapped controller; it is released together with the
        /// controller.
        /// </summary>
        public SafeHandle ServiceHandle => controller.ServiceHandle;

        public string ServiceName
        {
            get => controller.ServiceName;
            set => controller.ServiceName = value;
        }

        public ServiceType ServiceType => controller.ServiceType;

        public ServiceControllerStatus Status => controller.Status;

        public void Close() => controller.Close();

        public void Refresh() => controller.Refresh();

        /// <summary>
        /// Returns once the start request is sent; call WaitForStatus to wait until the service is
        /// running.
        /// </summary>
        public void Start() => controller.Start();

        public void Start(string[] args) => controller.Start(args);

        public void Stop() => controller.Stop();

        /// <summary>
        /// Blocks until the service reaches desiredStatus, or throws when the timeout passes first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) => controller.WaitForStatus(desiredStatus, timeout);

        public void Dispose() => controller.Dispose();
    }
}
