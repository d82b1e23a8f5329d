/*
 * Modal dialog for entering a new activation code, driven by a presenter passed to ShowDialog.
 * Each edit of the text box asks that presenter to validate the view, and the presenter answers
 * through ShowValidationError and OkButtonEnabled. OK starts disabled, and OK and Cancel close the
 * dialog with their DialogResult values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ralnovex.Agent.Service.Controller
{
  public class ResetActivationCodeView : Form, IResetActivationCodeView
  {
    /// <summary>
    /// Null until ShowDialog(presenter) sets it; the TextChanged handler calls it, so the text must
    /// not change before that call.
    /// </summary>
    private IResetActivationCodePresenter serviceControllerPresenter;

    public ResetActivationCodeView()
      : base()
    {
      this.InitializeComponent();
    }

    #region IResetActivationCodeView Interface 

    /// <summary>
    /// Shows the message beside the text box; an empty message removes the error icon, as
    /// ErrorProvider does.
    /// </summary>
    public void ShowValidationError(string message)
    {
        this.DialogErrorProvider.SetError(this.ActivationCodeTextBox, message);
    }

        public bool OkButtonEnabled
        {
            get
            {
                return this.OkButton.Enabled;
            }
            set
            {
                this.OkButton.Enabled = value;
            }
        }

        /// <summary>
        /// Stores the presenter first so that validation during editing has a target, then blocks
        /// until the dialog closes and returns OK or Cancel from the button used, or from Enter or
        /// Escape.
        /// </summary>
        public DialogResult ShowDialog(IResetActivationCodePresenter presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            this.serviceControllerPresenter = presenter;
            return this.ShowDialog();
        }

        /// <summary>
        /// Raw text box contents, not trimmed.
        /// </summary>
        public string ActivationCode
        {
            get
            {
                return this.ActivationCodeTextBox.Text;
            }
        }

        #endregion

        #region Event Handlers

        private void ActivationCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            serviceControllerPresenter.ValidateActivationCode(this);
            
        }

    #endregion

    #region Windows Form Designer generated code

    private IContainer components;
    private Panel HeaderPanel;
    private Panel ApplicationNamePanel;
    private Label ApplicationTitleLabel;
    private Panel CompanyLogoPanel;
    private Panel StatusPanel;
    private Panel FooterPanel;
    private NotifyIcon TrayIcon;
    private ContextMenuStrip ServiceContextMenu;
    private ToolStripMenuItem StatusToolStripMenuItem;
    private ToolStripSeparator StatusToolStripSeparator;
    private ToolStripMenuItem StartToolStripMenuItem;
    private ToolStripMenuItem StopToolStripMenuItem;
    private ToolStripMenuItem RestartToolStripMenuItem;
    private ToolStripSeparator ExitToolStripSeparator;
    private ToolStripMenuItem ExitToolStripMenuItem;
    private TextBox ActivationCodeTextBox;
    private Button CancelDialogButton;
    private Button OkButton;
    private Label label2;
    private Label label1;
    private ErrorProvider DialogErrorProvider;

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      var resources = new ComponentResourceManager(typeof(ResetActivationCodeView));
      this.HeaderPanel = new Panel();
      this.ApplicationNamePanel = new Panel();
      this.ApplicationTitleLabel = new Label();
      this.CompanyLogoPanel = new Panel();
      this.StatusPanel = new Panel();
      this.label2 = new Label();
      this.label1 = new Label();
      this.ActivationCodeTextBox = new TextBox();
      this.FooterPanel = new Panel();
      this.CancelDialogButton = new Button();
      this.OkButton = new Button();
      this.TrayIcon = new NotifyIcon(this.components);
      this.ServiceContextMenu = new ContextMenuStrip(this.components);
      this.StatusToolStripMenuItem = new ToolStripMenuItem();
      this.StatusToolStripSeparator = new ToolStripSeparator();
      this.StartToolStripMenuItem = new ToolStripMenuItem();
      this.StopToolStripMenuItem = new ToolStripMenuItem();
      this.RestartToolStripMenuItem = new ToolStripMenuItem();
      this.ExitToolStripSeparator = new ToolStripSeparator();
      this.ExitToolStripMenuItem = new ToolStripMenuItem();
      this.DialogErrorProvider = new ErrorProvider(this.components);
      this.HeaderPanel.SuspendLayout();
      this.ApplicationNamePanel.SuspendLayout();
      this.StatusPanel.SuspendLayout();
      this.FooterPanel.SuspendLayout();
      this.ServiceContextMenu.SuspendLayout();
      ((ISupportInitialize)this.DialogErrorProvider).BeginInit();
      this.SuspendLayout();
      // 
      // HeaderPanel
      // 
      this.HeaderPanel.BackColor = Color.White;
      this.HeaderPanel.Controls.Add(this.ApplicationNamePanel);
      this.HeaderPanel.Controls.Add(this.CompanyLogoPanel);
      this.HeaderPanel.Dock = DockStyle.Top;
      this.HeaderPanel.Location = new Point(0, 0);
      this.HeaderPanel.Name = "HeaderPanel";
      this.HeaderPanel.Size = new Size(395, 57);
      this.HeaderPanel.TabIndex = 10;
      // 
      // ApplicationNamePanel
      // 
      this.ApplicationNamePanel.Controls.Add(this.ApplicationTitleLabel);
      this.ApplicationNamePanel.Dock = DockStyle.Fill;
      this.ApplicationNamePanel.Location = new Point(0, 0);
      this.ApplicationNamePanel.Name = "ApplicationNamePanel";
      this.ApplicationNamePanel.Size = new Size(334, 57);
      this.ApplicationNamePanel.TabIndex = 2;
      // 
      // ApplicationTitleLabel
      // 
      this.ApplicationTitleLabel.AutoSize = true;
      this.ApplicationTitleLabel.Font = new Font("Calibri", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
      this.ApplicationTitleLabel.ForeColor = Color.FromArgb(34, 67, 110);
      this.ApplicationTitleLabel.Location = new Point(12, 15);
      this.ApplicationTitleLabel.Name = "ApplicationTitleLabel";
      this.ApplicationTitleLabel.Size = new Size(232, 29);
      this.ApplicationTitleLabel.TabIndex = 0;
      this.ApplicationTitleLabel.Text = "Reset Activation Code";
      // 
      // CompanyLogoPanel
      // 
      this.CompanyLogoPanel.BackColor = Color.White;
      this.CompanyLogoPanel.BackgroundImage = Ralnovex.Agent.Service.Controller.Properties.Resources._lock;
      this.CompanyLogoPanel.BackgroundImageLayout = ImageLayout.Center;
      this.CompanyLogoPanel.Dock = DockStyle.Right;
      this.CompanyLogoPanel.Location = new Point(334, 0);
      this.CompanyLogoPanel.Name = "CompanyLogoPanel";
      this.CompanyLogoPanel.Size = new Size(61, 57);
      this.CompanyLogoPanel.TabIndex = 1;
      // 
      // StatusPanel
      // 
      this.StatusPanel.Controls.Add(this.label2);
      this.StatusPanel.Controls.Add(this.label1);
      this.StatusPanel.Controls.Add(this.ActivationCodeTextBox);
      this.StatusPanel.Dock = DockStyle.Fill;
      this.StatusPanel.Location = new Point(0, 57);
      this.StatusPanel.Name = "StatusPanel";
      this.StatusPanel.Padding = new Padding(5);
      this.StatusPanel.Size = new Size(395, 125);
      this.StatusPanel.TabIndex = 11;
      // 
      // label2
      // 
      this.label2.Dock = DockStyle.Top;
      this.label2.ForeColor = Color.FromArgb(18, 83, 171);
      this.label2.Location = new Point(5, 5);
      this.label2.Name = "label2";
      this.label2.Padding = new Padding(4);
      this.label2.Size = new Size(385, 42);
      this.label2.TabIndex = 2;
      this.label2.Text = "Enter the new activation code as provided by the web site.\r\nResetting the activation code requires an Agent service restart:\r\n";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Point(33, 65);
      this.label1.Name = "label1";
      this.label1.Size = new Size(85, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Activation Code:";
      // 
      // ActivationCodeTextBox
      // 
      this.ActivationCodeTextBox.Location = new Point(131, 62);
      this.ActivationCodeTextBox.Name = "ActivationCodeTextBox";
      this.ActivationCodeTextBox.Size = new Size(231, 20);
      this.ActivationCodeTextBox.TabIndex = 0;
      this.ActivationCodeTextBox.TextChanged += new EventHandler(this.ActivationCodeTextBox_TextChanged);
      // 
      // FooterPanel
      // 
      this.FooterPanel.Controls.Add(this.CancelDialogButton);
      this.FooterPanel.Controls.Add(this.OkButton);
      this.FooterPanel.Dock = DockStyle.Bottom;
      this.FooterPanel.Location = new Point(0, 182);
      this.FooterPanel.Name = "FooterPanel";
      this.FooterPanel.Size = new Size(395, 33);
      this.FooterPanel.TabIndex = 8;
      // 
      // CancelDialogButton
      // 
      this.CancelDialogButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.CancelDialogButton.DialogResult = DialogResult.Cancel;
      this.CancelDialogButton.Location = new Point(309, 6);
      this.CancelDialogButton.Name = "CancelDialogButton";
      this.CancelDialogButton.Size = new Size(80, 22);
      this.CancelDialogButton.TabIndex = 1;
      this.CancelDialogButton.Text = "Ca&ncel";
      this.CancelDialogButton.UseVisualStyleBackColor = true;
      // 
      // OkButton
      // 
      this.OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.OkButton.DialogResult = DialogResult.OK;
      this.OkButton.Enabled = false;
      this.OkButton.Location = new Point(225, 6);
      this.OkButton.Name = "OkButton";
      this.OkButton.Size = new Size(80, 22);
      this.OkButton.TabIndex = 0;
      this.OkButton.Text = "O&k";
      this.OkButton.UseVisualStyleBackColor = true;
      // 
      // TrayIcon
      // 
      this.TrayIcon.Icon = (Icon)resources.GetObject("TrayIcon.Icon");
      this.TrayIcon.Text = "Ralnovex Agent Service";
      this.TrayIcon.Visible = true;
      // 
      // ServiceContextMenu
      // 
      this.ServiceContextMenu.Items.AddRange(new ToolStripItem[]
      {
        this.StatusToolStripMenuItem,
        this.StatusToolStripSeparator,
        this.StartToolStripMenuItem,
        this.StopToolStripMenuItem,
        this.RestartToolStripMenuItem,
        this.ExitToolStripSeparator,
        this.ExitToolStripMenuItem
      });
      this.ServiceContextMenu.Name = "serviceContextMenu";
      this.ServiceContextMenu.Size = new Size(120, 126);
      // 
      // StatusToolStripMenuItem
      // 
      this.StatusToolStripMenuItem.Enabled = false;
      this.StatusToolStripMenuItem.ForeColor = SystemColors.ControlText;
      this.StatusToolStripMenuItem.Name = "StatusToolStripMenuItem";
      this.StatusToolStripMenuItem.Size = new Size(119, 22);
      this.StatusToolStripMenuItem.Text = "Running";
      // 
      // StatusToolStripSeparator
      // 
      this.StatusToolStripSeparator.Name = "StatusToolStripSeparator";
      this.StatusToolStripSeparator.Size = new Size(116, 6);
      // 
      // StartToolStripMenuItem
      // 
      this.StartToolStripMenuItem.Enabled = false;
      this.StartToolStripMenuItem.Name = "StartToolStripMenuItem";
      this.StartToolStripMenuItem.Size = new Size(119, 22);
      this.StartToolStripMenuItem.Text = "Start";
      // 
      // StopToolStripMenuItem
      // 
      this.StopToolStripMenuItem.Name = "StopToolStripMenuItem";
      this.StopToolStripMenuItem.Size = new Size(119, 22);
      this.StopToolStripMenuItem.Text = "Stop";
      // 
      // RestartToolStripMenuItem
      // 
      this.RestartToolStripMenuItem.Name = "RestartToolStripMenuItem";
      this.RestartToolStripMenuItem.Size = new Size(119, 22);
      this.RestartToolStripMenuItem.Text = "Restart";
      // 
      // ExitToolStripSeparator
      // 
      this.ExitToolStripSeparator.Name = "ExitToolStripSeparator";
      this.ExitToolStripSeparator.Size = new Size(116, 6);
      // 
      // ExitToolStripMenuItem
      // 
      this.ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
      this.ExitToolStripMenuItem.Size = new Size(119, 22);
      this.ExitToolStripMenuItem.Text = "E&xit";
      // 
      // DialogErrorProvider
      // 
      this.DialogErrorProvider.ContainerControl = this;
      // 
      // ResetActivationCodeView
      // 
      this.AcceptButton = this.OkButton;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.CancelDialogButton;
      this.ClientSize = new Size(395, 215);
      this.Controls.Add(this.StatusPanel);
      this.Controls.Add(this.FooterPanel);
      this.Controls.Add(this.HeaderPanel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Icon = (Icon)resources.GetObject("$this.Icon");
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ResetActivationCodeView";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Reset Activation Code";
      this.HeaderPanel.ResumeLayout(false);
      this.ApplicationNamePanel.ResumeLayout(false);
      this.ApplicationNamePanel.PerformLayout();
      this.StatusPanel.ResumeLayout(false);
      this.StatusPanel.PerformLayout();
      this.FooterPanel.ResumeLayout(false);
      this.ServiceContextMenu.ResumeLayout(false);
      ((ISupportInitialize)this.DialogErrorProvider).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
