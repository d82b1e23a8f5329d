/*
 * Gives typed access to the controller's localized texts. Each property looks up a fixed key in
 * the Strings resource set through one shared ResourceManager, using Culture when it is set. The
 * keys fall into groups: connection status and its tooltips, activation code validation errors,
 * start and stop failure and timeout messages, Windows service state names, command captions and
 * dialog titles. A key missing from the resources yields null rather than an exception, as
 * ResourceManager.GetString does.
 */
using System.Globalization;
using System.Resources;

namespace Ralnovex.Agent.Service.Controller
{
    /// <summary>
    /// The texts the tool shows, from Strings.resx.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The base name must match the embedded resource's namespace-qualified name, or every
        /// lookup throws MissingManifestResourceException. Resources load lazily, so a wrong name
        /// only shows at the first property read.
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("Ralnovex.Agent.Service.Controller.Strings", typeof(Strings).Assembly);

        /// <summary>
        /// When left null, lookups use the current thread's UI culture. Setting it forces one
        /// culture for every property at once, since each one reads it per call.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property re-reads the resource on every access, so a Culture change applies to the
        /// next read with no cached copy to clear.
        /// </summary>
        internal static string ConnectionStatusConnected
        {
            get { return ResourceManager.GetString("ConnectionStatusConnected", Culture); }
        }

        internal static string ConnectionStatusForbidden
        {
            get { return ResourceManager.GetString("ConnectionStatusForbidden", Culture); }
        }

        internal static string ConnectionStatusNotConnected
        {
            get { return ResourceManager.GetString("ConnectionStatusNotConnected", Culture); }
        }

        internal static string ConnectionStatusServerMaintenance
        {
            get { return ResourceManager.GetString("ConnectionStatusServerMaintenance", Culture); }
        }

        /// <summary>
        /// Tooltips exist only for the forbidden, server maintenance and unauthorized states, not
        /// for connected or not connected.
        /// </summary>
        internal static string ConnectionStatusToolTipForbidden
        {
            get { return ResourceManager.GetString("ConnectionStatusToolTipForbidden", Culture); }
        }

        internal static string ConnectionStatusToolTipServerMaintenance
        {
            get { return ResourceManager.GetString("ConnectionStatusToolTipServerMaintenance", Culture); }
        }

        internal static string ConnectionStatusToolTipUnauthorized
        {
            get { return ResourceManager.GetString("ConnectionStatusToolTipUnauthorized", Culture); }
        }

        internal static string ConnectionStatusUnauthorized
        {
            get { return ResourceManager.GetString("ConnectionStatusUnauthorized", Culture); }
        }

        /// <summary>
        /// The checksum failure and the format failure of an activation code are separate keys, so
        /// each can be reported with its own message.
        /// </summary>
        internal static string InvalidActivationCodeCrcError
        {
            get { return ResourceManager.GetString("InvalidActivationCodeCrcError", Culture); }
        }

        internal static string InvalidActivationCodeFormatError
        {
            get { return ResourceManager.GetString("InvalidActivationCodeFormatError", Culture); }
        }

        internal static string MessageActivationCodeResetFailed
        {
            get { return ResourceManager.GetString("MessageActivationCodeResetFailed", Culture); }
        }

        internal static string MessageRalnovexAgentStartError
        {
            get { return ResourceManager.GetString("MessageRalnovexAgentStartError", Culture); }
        }

        internal static string MessageRalnovexAgentStopError
        {
            get { return ResourceManager.GetString("MessageRalnovexAgentStopError", Culture); }
        }

        internal static string MessageServiceStartTimeout
        {
            get { return ResourceManager.GetString("MessageServiceStartTimeout", Culture); }
        }

        internal static string MessageServiceStopTimeout
        {
            get { return ResourceManager.GetString("MessageServiceStopTimeout", Culture); }
        }

        /// <summary>
        /// State names cover the ServiceControllerStatus values plus NotInstalled, which that enum
        /// does not have.
        /// </summary>
        internal static string ServiceControllerStatusContinuePending
        {
            get { return ResourceManager.GetString("ServiceControllerStatusContinuePending", Culture); }
        }

        internal static string ServiceControllerStatusNotInstalled
        {
            get { return ResourceManager.GetString("ServiceControllerStatusNotInstalled", Culture); }
        }

        internal static string ServiceControllerStatusPausePending
        {
            get { return ResourceManager.GetString("ServiceControllerStatusPausePending", Culture); }
        }

        internal static string ServiceControllerStatusPaused
        {
            get { return ResourceManager.GetString("ServiceControllerStatusPaused", Culture); }
        }

        internal static string ServiceControllerStatusRunning
        {
            get { return ResourceManager.GetString("ServiceControllerStatusRunning", Culture); }
        }

        internal static string ServiceControllerStatusStartPending
        {
            get { return ResourceManager.GetString("ServiceControllerStatusStartPending", Culture); }
        }

        internal static string ServiceControllerStatusStopPending
        {
            get { return ResourceManager.GetString("ServiceControllerStatusStopPending", Culture); }
        }

        internal static string ServiceControllerStatusStopped
        {
            get { return ResourceManager.GetString("ServiceControllerStatusStopped", Culture); }
        }

        internal static string ServiceStart
        {
            get { return ResourceManager.GetString("ServiceStart", Culture); }
        }

        internal static string ServiceStop
        {
            get { return ResourceManager.GetString("ServiceStop", Culture); }
        }

        internal static string TitleActivationCodeResetFailed
        {
            get { return ResourceManager.GetString("TitleActivationCodeResetFailed", Culture); }
        }

        internal static string TitleServiceTimeout
        {
            get { return ResourceManager.GetString("TitleServiceTimeout", Culture); }
        }
    }
}
