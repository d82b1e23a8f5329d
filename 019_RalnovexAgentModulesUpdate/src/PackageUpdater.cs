/*
 * Runs an install-verify-or-roll-back update of one service package: the constructor reads the new
 * version from the package, and Update checks that the versions differ, installs the new package,
 * stops the old service and starts the new one within UpdateTimeout limits, and only then
 * uninstalls the old version. Any failure after the version check triggers Rollback, which kills
 * and uninstalls the new version and restarts the old one before the exception is rethrown.
 * Subclasses supply the product name, the old version, service managers, start command lines,
 * install properties and cached installer paths. An old version equal to ZeroVersion means there
 * is no old service to stop, restart or uninstall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Agent.Modules.Update.Messages;
using Ralnovex.Common.Utils;
using log4net;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Updates a service and preserves settings. The installation is verified by starting the service
    /// and monitoring if it stays alive during a timeout. Failed installations will be rolled back.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "What are you gonna do?")]
    public abstract class PackageUpdater : IPackageUpdater
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sentinel for "no old installation": Verify and RestartOldService skip old-service work
        /// unless OldVersion is greater than it, and Uninstall skips any version equal to it.
        /// </summary>
        private static readonly Version zeroVersion = new Version(0, 0, 0, 0);

        private readonly IPackageInstaller installer;

        private readonly string path;

        /// <summary>
        /// A null or empty result means the version has no cached installer; Uninstall then logs a
        /// warning instead of failing.
        /// </summary>
        protected internal abstract string GetCachedInstallerPath(Version version);
        /// <summary>
        /// Verify passes true when starting the new version; RestartOldService passes false when
        /// bringing the old version back.
        /// </summary>
        protected internal abstract CommandLine GetCommandLine(bool upgrading);
        protected internal abstract IEnumerable<InstallerProperty> GetInstallProperties();
        public abstract Version OldVersion { get; }
        public abstract string ProductName { get; }
        /// <summary>
        /// Every caller here wraps the returned manager in a using block, so each call should
        /// return a manager that the caller may dispose.
        /// </summary>
        protected internal abstract IServiceManager GetServiceManager(Version version);
        protected static Version ZeroVersion => zeroVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageUpdater"/> class.
        /// </summary>
        /// <param name="installer">Instance used to perform installation operations.</param>
        /// <param name="path">The path.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="installer"/> is a <see langword="null"/> reference -or- <paramref name="path"/> is a <see
        /// langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is a empty string -or- <paramref name="path"/> does not point to an
        /// Windows Installer (.msi) file.
        /// </exception>
        protected PackageUpdater(IPackageInstaller installer, string path)
        {
            if (installer == null)
            {
                throw new ArgumentNullException("installer");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("'path' cannot be an empty string.", "path");
            }

            this.installer = installer;
            this.path = path;
            // The version is read before any subclass constructor body runs, so subclasses can
            // already use NewVersion while initializing.
            NewVersion = this.installer.GetProductVersion(this.path);
        }

        /// <summary>
        /// The new version of the product being updated.
        /// </summary>
        public Version NewVersion { get; private set; }

        /// <summary>
        /// Updates the product in the msi file..
        /// </summary>
        public void Update(UpdateTimeout timeout, CancellationToken cancellationToken)
        {
            // Runs outside the try block, so an UpdateVersionException for equal versions is
            // thrown without any rollback.
            ValidateInstallationRequired();

            try
            {
                Install();
                Verify(timeout, cancellationToken);
                Uninstall(OldVersion);
            }
            catch (Exception exception)
            {
                log.ErrorFormat("Unable to install upgrade: {0} {1} {2}", ProductName, NewVersion, exception);
                // If Rollback itself throws, that exception leaves this catch block instead of the
                // original one.
                Rollback();
                throw;
            }
        }

        private void Install()
        {
            try
            {
                var properties = GetInstallProperties();

                // Only InstallerException is wrapped below; any other exception from the installer
                // passes through unchanged.
                installer.Install(path, properties.ToArray());

                log.InfoFormat("Installed package: {0} {1}", ProductName, NewVersion);
            }
            catch (InstallerException exception)
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture, "Could not install service: {0} {1}", ProductName, NewVersion);

                // Adds the product name and version to the message and keeps the original
                // exception as the inner exception.
                throw new InstallerException(message, exception);
            }
        }

        private bool IsStopping(Version version)
        {
            using (var serviceManager = GetServiceManager(version))
            {
                // StopPending here means an earlier clean stop was begun but had not finished.
                return serviceManager.Status == ServiceControllerStatus.StopPending;
            }
        }

        private void RestartOldService()
        {
            if (OldVersion > zeroVersion)
            {
                log.InfoFormat("Restarting old version: {0} {1}", ProductName, OldVersion);

                // A service still in StopPending is killed before the start is attempted.
                if (IsStopping(OldVersion))
                {
                    log.Info("Old service is stopping - killing service.");

                    // Passes false, so the service is killed at once and the empty token is never
                    // consulted.
                    StopService(OldVersion, false, System.Threading.CancellationToken.None);
                }

                log.Info("Starting service.");

                // Starts with upgrading set to false, so the command line has no upgrade
                // parameter.
                StartService(OldVersion, false, System.Threading.CancellationToken.None);
            }
            else
            {
                log.InfoFormat("There is no old version of the service to restart {0} {1}", ProductName, OldVersion);
            }
        }

        private void Rollback()
        {
            log.InfoFormat("Rolling back installation {0} {1}->{2}", ProductName, NewVersion, OldVersion);

            try
            {
                // Failure to stop the new service is only logged, so the uninstall of the new
                // version below is still attempted.
                try
                {
                    log.InfoFormat("Stopping new service of service: {0} {1}", ProductName, NewVersion);

                    StopService(NewVersion, false, System.Threading.CancellationToken.None);

                    log.InfoFormat("Stopped new service: {0} {1}", ProductName, NewVersion);
                }
                catch (Exception exception)
                {
                    log.ErrorFormat("Failed to stop service. Will attempt uninstall: {0} {1} {2}", ProductName,
                                    NewVersion, exception);
                }

                // If this uninstall throws, the finally block still restarts the old service
                // before the exception leaves Rollback.
                Uninstall(NewVersion);
            }
            finally
            {
                RestartOldService();
                log.InfoFormat(CultureInfo.InvariantCulture, "Rolled back installation {0} {1}->{2}", ProductName, NewVersion, OldVersion);
            }
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="upgrading">if set to <see langword="true"/> the 'Upgrade' command line parameter is included when starting the service.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        protected void StartService(Version version, bool upgrading, CancellationToken cancellationToken)
        {
            // The command line is built before the service manager is created, so the manager is
            // not open while it is being built.
            var commandLine = GetCommandLine(upgrading);

            using (var serviceManager = GetServiceManager(version))
            {
                serviceManager.Start(commandLine, cancellationToken);
            }
        }

        private void StopService(Version version, bool attemptCleanStop, CancellationToken cancellationToken)
        {
            using (var serviceManager = GetServiceManager(version))
            {
                // With true, the call waits on the token and can end with
                // OperationCanceledException; with false, the token is ignored and the process is
                // killed.
                if (attemptCleanStop)
                {
                    serviceManager.Stop(cancellationToken);
                }
                else
                {
                    serviceManager.Kill();
                }
            }
        }

        private void Uninstall(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            try
            {
                // Uninstall(ZeroVersion) does nothing at all, so the final step of Update is a
                // no-op when there was no old installation.
                if (version != zeroVersion)
                {
                    log.InfoFormat("Uninstalling:  {0} {1}", ProductName, version);

                    var installerPath = GetCachedInstallerPath(version);

                    // A missing cached installer is treated as "already gone" rather than as an
                    // error, so Update and Rollback can carry on.
                    if (!string.IsNullOrEmpty(installerPath))
                    {
                        log.InfoFormat("Installer path: {0}", installerPath);

                        installer.Uninstall(installerPath);

                        log.InfoFormat("Uninstalled: {0} {1}", ProductName, version);
                    }
                    else
                    {
                        log.WarnFormat("Could not find installer to uninstall service. It is probably not installed: {0} {1}", ProductName, version);
                    }
                }
            }
            catch (InstallerException exception)
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture, "Could not uninstall service: {0} {1}", ProductName, version);

                // As in Install, only InstallerException is rewrapped with the product and
                // version; other exceptions propagate as they are.
                throw new InstallerException(message, exception);
            }
        }

        /// <summary>
        /// Checks if this product is installed and check if installation should run.
        /// </summary>
        protected virtual void ValidateInstallationRequired()
        {
            log.Info("Updating package:");
            log.InfoFormat("  Product: {0}", ProductName);
            log.InfoFormat("  New Version: {0}", NewVersion);
            log.InfoFormat("  Old Version: {0}", OldVersion);

            if (NewVersion == OldVersion)
            {
                log.InfoFormat("Installation of package not required: '{0} {1}'.", ProductName, NewVersion);

                throw new UpdateVersionException(NewVersion, OldVersion);
            }
        }

        /// <summary>
        /// Verifies if the newly installed service can run.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        protected internal virtual void Verify(UpdateTimeout timeout, CancellationToken cancellationToken)
        {
            if (timeout == null)
            {
                throw new ArgumentNullException("timeout");
            }

            log.InfoFormat("Validating new service: {0} {1}", ProductName, NewVersion);

            // When we first start the new service, we shut down all other services running,
            // so the last old service wil shut down normally taking it's time shutting down.
            using (var stopOldServiceCancellationTokenSource = new CancellationTokenSource(timeout.ServiceStop))
            using (
                var stopOldServiceLinkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    stopOldServiceCancellationTokenSource.Token, cancellationToken))
                try
                {
                    // The clean stop is limited both by timeout.ServiceStop and by the caller's
                    // token through the linked source.
                    if (OldVersion > zeroVersion)
                    {
                        StopService(
                            OldVersion, true, stopOldServiceLinkedCancellationTokenSource.Token);
                    }
                }
                catch (OperationCanceledException exception)
                {
                    // Tells caller cancellation apart from the ServiceStop timeout: caller
                    // cancellation aborts the update, and Update then rolls back.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        var message = string.Format(
                            CultureInfo.InvariantCulture,
                            "The update was cancelled while stopping the old version of the service: {0} {1}",
                            ProductName,
                            OldVersion);

                        throw new OperationCanceledException(message, exception, cancellationToken);
                    }

                    // Reaching this line means only the timeout expired, so the old service is
                    // killed and the update continues.
                    log.WarnFormat("Old version of the service could not be stopped. Killing service: {0} {1}",
                                   ProductName, OldVersion);

                    StopService(OldVersion, false, System.Threading.CancellationToken.None);
                }

            // Give the service some time to run an verify it's fully operational. Services that has
            // not been fully operational after this timeout will be considered to be in a 'failing' state.
            using (var startNewServiceCancellationTokenSource = new CancellationTokenSource(timeout.ServiceStart))
            using (
                var startNewServicelinkedCancellationTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(
                        startNewServiceCancellationTokenSource.Token, cancellationToken))
            {
                try
                {
                    // The new service must start before timeout.ServiceStart expires or the caller
                    // cancels; either case cancels the linked token.
                    StartService(NewVersion, true, startNewServicelinkedCancellationTokenSource.Token);
                }
                catch (OperationCanceledException exception)
                {
                    var message = string.Format(
                        CultureInfo.InvariantCulture,
                        "The update was cancelled while starting the new version of the service: {0} {1}", ProductName,
                        NewVersion);

                    // Both a timeout and a caller cancellation end up here, carrying the token
                    // from the exception, and Update's catch block then rolls back.
                    throw new OperationCanceledException(message, exception, exception.CancellationToken);
                }
            }
        }
    }
}
