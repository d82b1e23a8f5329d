namespace Ralnovex.Agent.Service
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.ServiceProcess;
	using Ralnovex.Agent.Framework;
	using Ralnovex.Agent.Framework.Modules;

	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private System.ComponentModel.IContainer components = null;

		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

		public ProjectInstaller()
		{
			this.InitializeComponent();

			this.serviceInstaller1.DisplayName = this.DisplayName;
			this.serviceInstaller1.ServiceName = this.ServiceName;
		}

		private string DisplayName
		{
			get
			{
				return "Ralnovex Agent Service " + AssemblyInformation.FileVersion;
			}
		}

		private string ServiceName
		{
			get
			{
				return ServiceInstallation.GetServiceName(AssemblyInformation.FileVersion);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();

			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;

			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

			this.serviceInstaller1.Description = "Ralnovex Agent Service";
			this.serviceInstaller1.DisplayName = "Ralnovex Agent Service";
			this.serviceInstaller1.ServiceName = "AgentService";

			this.Installers.AddRange(
			new System.Configuration.Install.Installer[] {
			this.serviceProcessInstaller1,
			this.serviceInstaller1});
		}
	}
}
