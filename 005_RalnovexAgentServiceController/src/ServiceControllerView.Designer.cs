namespace Ralnovex.Agent.Service.Controller
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Ralnovex.Agent.Service.Controller.Properties;

    partial class ServiceControllerView
    {
        private IContainer components = null;
        private bool disposed;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
                disposed = true;
            }
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceControllerView));
			this.FooterPanel = new System.Windows.Forms.Panel();
			this.WebsiteLink = new System.Windows.Forms.LinkLabel();
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.ApplicationNamePanel = new System.Windows.Forms.Panel();
			this.ApplicationTitleLabel = new System.Windows.Forms.Label();
			this.ProductLogoPanel = new System.Windows.Forms.Panel();
			this.StatusGroup = new System.Windows.Forms.GroupBox();
			this.AgentNameLabel = new System.Windows.Forms.Label();
			this.AgentNameDescriptionLabel = new System.Windows.Forms.Label();
			this.AgentIdLabel = new System.Windows.Forms.Label();
			this.AgentIdDescriptionLabel = new System.Windows.Forms.Label();
			this.RestartButton = new System.Windows.Forms.Button();
			this.RalnovexServerLabel = new System.Windows.Forms.Label();
			this.RalnovexServerDescriptionLabel = new System.Windows.Forms.Label();
			this.ResetActivationCodeButton = new System.Windows.Forms.Button();
			this.ServiceToggleButton = new System.Windows.Forms.Button();
			this.ConnectionStatusLabel = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.ConnectionStatusDescriptionLabel = new System.Windows.Forms.Label();
			this.StatusDescriptionLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.FooterPanel.SuspendLayout();
			this.HeaderPanel.SuspendLayout();
			this.ApplicationNamePanel.SuspendLayout();
			this.StatusGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// FooterPanel
			// 
			this.FooterPanel.Controls.Add(this.WebsiteLink);
			this.FooterPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.FooterPanel.Location = new System.Drawing.Point(0, 265);
			this.FooterPanel.Name = "FooterPanel";
			this.FooterPanel.Size = new System.Drawing.Size(523, 30);
			this.FooterPanel.TabIndex = 4;
			// 
			// WebsiteLink
			// 
			this.WebsiteLink.AutoSize = true;
			this.WebsiteLink.Location = new System.Drawing.Point(9, 8);
			this.WebsiteLink.Name = "WebsiteLink";
			this.WebsiteLink.Size = new System.Drawing.Size(215, 13);
			this.WebsiteLink.TabIndex = 2;
			this.WebsiteLink.TabStop = true;
			this.WebsiteLink.Tag = "https://www.vendor.example/";
			this.WebsiteLink.Text = "Copyright © Example Vendor. All rights reserved";
			this.WebsiteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.BackColor = System.Drawing.Color.White;
			this.HeaderPanel.Controls.Add(this.ApplicationNamePanel);
			this.HeaderPanel.Controls.Add(this.ProductLogoPanel);
			this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
			this.HeaderPanel.Name = "HeaderPanel";
			this.HeaderPanel.Size = new System.Drawing.Size(523, 70);
			this.HeaderPanel.TabIndex = 6;
			// 
			// ApplicationNamePanel
			// 
			this.ApplicationNamePanel.Controls.Add(this.ApplicationTitleLabel);
			this.ApplicationNamePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ApplicationNamePanel.Location = new System.Drawing.Point(159, 0);
			this.ApplicationNamePanel.Name = "ApplicationNamePanel";
			this.ApplicationNamePanel.Size = new System.Drawing.Size(364, 70);
			this.ApplicationNamePanel.TabIndex = 2;
			// 
			// ApplicationTitleLabel
			// 
			this.ApplicationTitleLabel.AutoSize = true;
			this.ApplicationTitleLabel.Font = new System.Drawing.Font("Calibri", 18F);
			this.ApplicationTitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.ApplicationTitleLabel.Location = new System.Drawing.Point(3, 18);
			this.ApplicationTitleLabel.Name = "ApplicationTitleLabel";
			this.ApplicationTitleLabel.Size = new System.Drawing.Size(256, 29);
			this.ApplicationTitleLabel.TabIndex = 0;
			this.ApplicationTitleLabel.Text = "Agent Management Tool";
			// 
			// ProductLogoPanel
			// 
			this.ProductLogoPanel.BackgroundImage = global::Ralnovex.Agent.Service.Controller.Properties.Resources.Ralnovex_Logo_Large1;
			this.ProductLogoPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ProductLogoPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.ProductLogoPanel.Location = new System.Drawing.Point(0, 0);
			this.ProductLogoPanel.Margin = new System.Windows.Forms.Padding(0);
			this.ProductLogoPanel.Name = "ProductLogoPanel";
			this.ProductLogoPanel.Size = new System.Drawing.Size(159, 70);
			this.ProductLogoPanel.TabIndex = 0;
			// 
			// StatusGroup
			// 
			this.StatusGroup.Controls.Add(this.AgentNameLabel);
			this.StatusGroup.Controls.Add(this.AgentNameDescriptionLabel);
			this.StatusGroup.Controls.Add(this.AgentIdLabel);
			this.StatusGroup.Controls.Add(this.AgentIdDescriptionLabel);
			this.StatusGroup.Controls.Add(this.RestartButton);
			this.StatusGroup.Controls.Add(this.RalnovexServerLabel);
			this.StatusGroup.Controls.Add(this.RalnovexServerDescriptionLabel);
			this.StatusGroup.Controls.Add(this.ResetActivationCodeButton);
			this.StatusGroup.Controls.Add(this.ServiceToggleButton);
			this.StatusGroup.Controls.Add(this.ConnectionStatusLabel);
			this.StatusGroup.Controls.Add(this.StatusLabel);
			this.StatusGroup.Controls.Add(this.ConnectionStatusDescriptionLabel);
			this.StatusGroup.Controls.Add(this.StatusDescriptionLabel);
			this.StatusGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.StatusGroup.Location = new System.Drawing.Point(0, 70);
			this.StatusGroup.Name = "StatusGroup";
			this.StatusGroup.Size = new System.Drawing.Size(523, 195);
			this.StatusGroup.TabIndex = 0;
			this.StatusGroup.TabStop = false;
			// 
			// AgentNameLabel
			// 
			this.AgentNameLabel.AutoSize = true;
			this.AgentNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AgentNameLabel.Location = new System.Drawing.Point(142, 61);
			this.AgentNameLabel.Name = "AgentNameLabel";
			this.AgentNameLabel.Size = new System.Drawing.Size(63, 16);
			this.AgentNameLabel.TabIndex = 15;
			this.AgentNameLabel.Text = "Unknown";
			// 
			// AgentNameDescriptionLabel
			// 
			this.AgentNameDescriptionLabel.AutoSize = true;
			this.AgentNameDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AgentNameDescriptionLabel.Location = new System.Drawing.Point(16, 61);
			this.AgentNameDescriptionLabel.Name = "AgentNameDescriptionLabel";
			this.AgentNameDescriptionLabel.Size = new System.Drawing.Size(86, 16);
			this.AgentNameDescriptionLabel.TabIndex = 14;
			this.AgentNameDescriptionLabel.Text = "Agent Name:";
			// 
			// AgentIdLabel
			// 
			this.AgentIdLabel.AutoSize = true;
			this.AgentIdLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AgentIdLabel.Location = new System.Drawing.Point(142, 29);
			this.AgentIdLabel.Name = "AgentIdLabel";
			this.AgentIdLabel.Size = new System.Drawing.Size(63, 16);
			this.AgentIdLabel.TabIndex = 13;
			this.AgentIdLabel.Text = "Unknown";
			// 
			// AgentIdDescriptionLabel
			// 
			this.AgentIdDescriptionLabel.AutoSize = true;
			this.AgentIdDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AgentIdDescriptionLabel.Location = new System.Drawing.Point(16, 29);
			this.AgentIdDescriptionLabel.Name = "AgentIdDescriptionLabel";
			this.AgentIdDescriptionLabel.Size = new System.Drawing.Size(62, 16);
			this.AgentIdDescriptionLabel.TabIndex = 12;
			this.AgentIdDescriptionLabel.Text = "Agent ID:";
			// 
			// RestartButton
			// 
			this.RestartButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.RestartButton.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.RestartButton.Location = new System.Drawing.Point(384, 55);
			this.RestartButton.Name = "RestartButton";
			this.RestartButton.Size = new System.Drawing.Size(132, 25);
			this.RestartButton.TabIndex = 11;
			this.RestartButton.Text = "Restart Agent";
			this.RestartButton.UseVisualStyleBackColor = true;
			this.RestartButton.Click += new System.EventHandler(this.RestartButton_Click);
			// 
			// RalnovexServerLabel
			// 
			this.RalnovexServerLabel.AutoSize = true;
			this.RalnovexServerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.RalnovexServerLabel.Location = new System.Drawing.Point(142, 157);
			this.RalnovexServerLabel.Name = "RalnovexServerLabel";
			this.RalnovexServerLabel.Size = new System.Drawing.Size(0, 16);
			this.RalnovexServerLabel.TabIndex = 10;
			// 
			// RalnovexServerDescriptionLabel
			// 
			this.RalnovexServerDescriptionLabel.AutoSize = true;
			this.RalnovexServerDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.RalnovexServerDescriptionLabel.Location = new System.Drawing.Point(16, 157);
			this.RalnovexServerDescriptionLabel.Name = "RalnovexServerDescriptionLabel";
			this.RalnovexServerDescriptionLabel.Size = new System.Drawing.Size(106, 16);
			this.RalnovexServerDescriptionLabel.TabIndex = 9;
			this.RalnovexServerDescriptionLabel.Text = "Ralnovex Server:";
			// 
			// ResetActivationCodeButton
			// 
			this.ResetActivationCodeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ResetActivationCodeButton.Location = new System.Drawing.Point(384, 86);
			this.ResetActivationCodeButton.Name = "ResetActivationCodeButton";
			this.ResetActivationCodeButton.Size = new System.Drawing.Size(133, 25);
			this.ResetActivationCodeButton.TabIndex = 1;
			this.ResetActivationCodeButton.Text = "Reset Activation Code...";
			this.ResetActivationCodeButton.UseVisualStyleBackColor = true;
			this.ResetActivationCodeButton.Click += new System.EventHandler(this.ResetActivationCodeButton_Click);
			// 
			// ServiceToggleButton
			// 
			this.ServiceToggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ServiceToggleButton.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.ServiceToggleButton.Location = new System.Drawing.Point(384, 25);
			this.ServiceToggleButton.Name = "ServiceToggleButton";
			this.ServiceToggleButton.Size = new System.Drawing.Size(132, 25);
			this.ServiceToggleButton.TabIndex = 0;
			this.ServiceToggleButton.Text = "Start Agent";
			this.ServiceToggleButton.UseVisualStyleBackColor = true;
			this.ServiceToggleButton.Click += new System.EventHandler(this.ServiceToggleButton_Click);
			// 
			// ConnectionStatusLabel
			// 
			this.ConnectionStatusLabel.AutoSize = true;
			this.ConnectionStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ConnectionStatusLabel.Location = new System.Drawing.Point(142, 125);
			this.ConnectionStatusLabel.Name = "ConnectionStatusLabel";
			this.ConnectionStatusLabel.Size = new System.Drawing.Size(97, 16);
			this.ConnectionStatusLabel.TabIndex = 3;
			this.ConnectionStatusLabel.Text = "Not Connected";
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StatusLabel.Location = new System.Drawing.Point(142, 93);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(82, 16);
			this.StatusLabel.TabIndex = 2;
			this.StatusLabel.Text = "Not Installed";
			// 
			// ConnectionStatusDescriptionLabel
			// 
			this.ConnectionStatusDescriptionLabel.AutoSize = true;
			this.ConnectionStatusDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ConnectionStatusDescriptionLabel.Location = new System.Drawing.Point(16, 125);
			this.ConnectionStatusDescriptionLabel.Name = "ConnectionStatusDescriptionLabel";
			this.ConnectionStatusDescriptionLabel.Size = new System.Drawing.Size(118, 16);
			this.ConnectionStatusDescriptionLabel.TabIndex = 1;
			this.ConnectionStatusDescriptionLabel.Text = "Connection Status:";
			// 
			// StatusDescriptionLabel
			// 
			this.StatusDescriptionLabel.AutoSize = true;
			this.StatusDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StatusDescriptionLabel.Location = new System.Drawing.Point(16, 93);
			this.StatusDescriptionLabel.Name = "StatusDescriptionLabel";
			this.StatusDescriptionLabel.Size = new System.Drawing.Size(114, 16);
			this.StatusDescriptionLabel.TabIndex = 0;
			this.StatusDescriptionLabel.Text = "Ralnovex Agent is:";
			// 
			// ServiceControllerView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(523, 295);
			this.Controls.Add(this.StatusGroup);
			this.Controls.Add(this.HeaderPanel);
			this.Controls.Add(this.FooterPanel);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(539, 333);
			this.Name = "ServiceControllerView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Ralnovex Agent Management Tool";
			this.FooterPanel.ResumeLayout(false);
			this.FooterPanel.PerformLayout();
			this.HeaderPanel.ResumeLayout(false);
			this.ApplicationNamePanel.ResumeLayout(false);
			this.ApplicationNamePanel.PerformLayout();
			this.StatusGroup.ResumeLayout(false);
			this.StatusGroup.PerformLayout();
			this.ResumeLayout(false);

        }
		#endregion

		private Panel FooterPanel;
        private Panel HeaderPanel;
        private Panel ProductLogoPanel;
        private Label ApplicationTitleLabel;
		private LinkLabel WebsiteLink;
        private Panel ApplicationNamePanel;
        private GroupBox StatusGroup;
        private Label StatusLabel;
        private Label ConnectionStatusDescriptionLabel;
        private Label StatusDescriptionLabel;
        private Button ServiceToggleButton;
        private Label ConnectionStatusLabel;
        private Button ResetActivationCodeButton;
        private ToolTip toolTip;
        private Label RalnovexServerDescriptionLabel;
        private Label RalnovexServerLabel;
        private Button RestartButton;
        private Label AgentNameLabel;
        private Label AgentNameDescriptionLabel;
        private Label AgentIdLabel;
        private Label AgentIdDescriptionLabel;
    }
}
