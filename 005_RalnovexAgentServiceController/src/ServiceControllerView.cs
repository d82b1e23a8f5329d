/*
 * Implements the agent management window as a passive view: the presenter pushes state in through
 * the setter methods and Enabled properties, and each button click calls back into one of the
 * presenter's async operations. Start and stop share one toggle button, whose caption and enabled
 * state are recomputed from two flags whenever either flag changes. The click handler then reads
 * that caption to choose the action. Control updates go through InvokeIfRequired. Loading the form
 * asks the presenter for a first status refresh, so Presenter must be assigned before the form is
 * shown.
 */
using Ralnovex.Agent.Service.Controller.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;


namespace Ralnovex.Agent.Service.Controller
{
    public partial class ServiceControllerView : Form, IServiceControllerView
    {
        /// <summary>
        /// The start and stop flags are kept in fields rather than on a button because both feed
        /// the single toggle button, where SetServiceToggleState combines them.
        /// </summary>
        private bool startEnabled;
        private bool stopEnabled;

        public ServiceControllerView()
        {
            InitializeComponent();
        }

        public IServiceControllerPresenter Presenter { get; set; }

        public bool ResetActivationCodeEnabled
        {
            get { return ResetActivationCodeButton.InvokeIfRequired(() => ResetActivationCodeButton.Enabled); }

            set { ResetActivationCodeButton.InvokeIfRequired(() => ResetActivationCodeButton.Enabled = value); }
        }

        public bool RestartEnabled
        {
            get { return this.InvokeIfRequired(() => RestartButton.Enabled); }

            set { this.InvokeIfRequired(() => RestartButton.Enabled = value); }
        }

        public bool StartEnabled
        {
            get { return startEnabled; }

            set
            {
                startEnabled = value;
                // Setting either flag redraws the toggle at once, so the presenter may set them in
                // any order; a passing state such as both false briefly disables the button.
                SetServiceToggleState();
            }
        }

        public bool StopEnabled
        {
            get { return stopEnabled; }

            set
            {
                stopEnabled = value;
                SetServiceToggleState();
            }
        }

        public void ShowNotification(string title, string text, NotificationIcon icon)
        {
            this.InvokeIfRequired(
                () =>
                {
                    // Zero means no extra options; right-to-left UI cultures add right alignment
                    // and RTL reading so the box matches the mirrored layout.
                    var options = (MessageBoxOptions)0;
                    if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    {
                        options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
                    }

                    var inner = ToMessageBoxIcon(icon);

                    // Passing this form as owner makes the box modal to this window.
                    MessageBox.Show(this, text, title, MessageBoxButtons.OK, inner, MessageBoxDefaultButton.Button1, options);
                }
            );
        }

        public void SetAgentIdentifierText(string identifier)
        {
            AgentIdLabel.InvokeIfRequired(() => AgentIdLabel.Text = identifier);
        }

        public void SetAgentNameText(string name)
        {
            AgentNameLabel.InvokeIfRequired(() => AgentNameLabel.Text = name);
        }

        public void SetConnectionStatusText(Uri serverAddress, string statusText, string toolTipText)
        {
            ConnectionStatusLabel.InvokeIfRequired(
                () =>
                {
                    ConnectionStatusLabel.Text = statusText;
                    toolTip.SetToolTip(ConnectionStatusLabel, toolTipText);
                    // A null address shows an empty server label instead of throwing.
                    RalnovexServerLabel.Text = serverAddress != null ? serverAddress.ToString() : string.Empty;
                });
        }

        public void SetStatusText(string statusText)
        {
            StatusLabel.InvokeIfRequired(() => StatusLabel.Text = statusText);
        }

        private void SetServiceToggleState()
        {
            ServiceToggleButton.InvokeIfRequired(
                () =>
                {
                    // Start wins when both flags are true, so StartEnabled=true with
                    // StopEnabled=true shows the start caption; when both are false the button is
                    // only disabled and keeps its previous caption.
                    if (StartEnabled)
                    {
                        ServiceToggleButton.Text = Strings.ServiceStart;
                        ServiceToggleButton.Enabled = true;
                    }
                    else if (StopEnabled)
                    {
                        ServiceToggleButton.Text = Strings.ServiceStop;
                        ServiceToggleButton.Enabled = true;
                    }
                    else
                    {
                        ServiceToggleButton.Enabled = false;
                    }
                });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Presenter must be set by now, otherwise this call throws a NullReferenceException
            // during load.
            Presenter.RefreshStatus();
        }

        private static MessageBoxIcon ToMessageBoxIcon(NotificationIcon icon)
        {
            switch (icon)
            {
                case NotificationIcon.None:
                    return MessageBoxIcon.None;

                case NotificationIcon.Info:
                    // Asterisk is the same icon as Information.
                    return MessageBoxIcon.Asterisk;

                case NotificationIcon.Warning:
                    return MessageBoxIcon.Warning;

                case NotificationIcon.Error:
                    return MessageBoxIcon.Error;

                default:
                    // Values outside the four known members throw instead of silently showing a
                    // box without an icon.
                    throw new InvalidEnumArgumentException(nameof(icon), (int)icon, typeof(NotificationIcon));
            }
        }

        /// <summary>
        /// As an async void handler, an exception from the presenter task surfaces on the UI thread
        /// rather than to any caller.
        /// </summary>
        private async void ServiceToggleButton_Click(object sender, EventArgs e)
        {
            // The caption written by SetServiceToggleState decides the action, so any caption
            // other than Strings.ServiceStart leads to a stop request.
            if (ServiceToggleButton.Text == Strings.ServiceStart)
            {
                await Presenter.StartServiceAsync();
            }
            else
            {
                await Presenter.StopServiceAsync();
            }
        }

        private async void RestartButton_Click(object sender, EventArgs e)
        {
            await Presenter.RestartServiceAsync();
        }

        private void Link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var process = new Process())
            {
                // UseShellExecute lets the shell open the address in the default browser;
                // disposing the Process afterwards only releases the handle, not the browser.
                var processStartInfo = new ProcessStartInfo("https://www.vendor.example/") { UseShellExecute = true };

                process.StartInfo = processStartInfo;
                process.Start();
            }
        }

        private async void ResetActivationCodeButton_Click(object sender, EventArgs e)
        {
            await Presenter.ResetActivationCodeAsync();
        }
    }
}
