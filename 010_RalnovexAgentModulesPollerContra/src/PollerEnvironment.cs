/*
 * Resolves poller file locations on the local machine and detects a GUI poller install by checking
 * whether its fixed directory exists. Data paths sit under the machine-wide application-data
 * folder and the CLI install path sits under Program Files. The performance monitor INI path
 * follows whichever of the GUI install folder or the module data folder applies.
 */
using System;
using System.IO;

using Ralnovex.Common.Utils.Adapters.IO;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	public sealed class PollerEnvironment : IPollerEnvironment
	{
		private readonly IDirectoryInfoFactory directoryInfoFactory;

		public PollerEnvironment(IDirectoryInfoFactory directoryInfoFactory)
		{
			this.directoryInfoFactory = directoryInfoFactory ?? throw new ArgumentNullException(nameof(directoryInfoFactory));
		}

		public string GetPollerModuleDataPath()
		{
			var commonDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			var path = Path.Combine(commonDocuments, @"belvoLio\Ralnovex\Agent\Modules\Poller");

			return path;
		}

		public string GetPollerDataPath(string name)
		{
			var dataPath = GetPollerModuleDataPath();
			// If name is rooted, Path.Combine returns name alone and drops the module data folder.
			var path = Path.Combine(dataPath, name);
			return path;
		}

		public string GetCliPollerExePath()
		{
			// Element zero of the command-line arguments is the running program's path;
			// GetDirectoryName returns null when that path is a root.
			var commandlineDirectoryName = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
			if (commandlineDirectoryName == null)
				return "pollercli.exe"; // hope it's on the path

			var path = Path.Combine(commandlineDirectoryName, "pollercli.exe");
			// The PollerInstall fallback path is returned without checking that it exists.
			if (!File.Exists(path)) // if not in root folder, look in the "PollerInstall" folder
				path = Path.Combine(commandlineDirectoryName, @"PollerInstall", "pollercli.exe");

			return path;
		}

		public string GetCliPollerInstallPath()
		{
			var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			var path = Path.Combine(programFiles, @"belvoLio\Ralnovex\Agent\Modules\Poller");
			return path;
		}

		public string GetGuiPollerInstallPath()
		{
			var path = @"C:\Ralnovex\Poller";
			return path;

		}

		public string GetPerformanceMonitorIniPath()
		{
			// For example, if the GUI folder exists, the result is
			// C:\Ralnovex\Poller\PollerPerfMon.ini.
			var dataPath = IsGuiPollerInstalled() ? GetGuiPollerInstallPath() : GetPollerModuleDataPath();
			var path = Path.Combine(dataPath, "PollerPerfMon.ini");

			return path;
		}

		public bool IsGuiPollerInstalled()
		{
			var guiPollerInstallPath = GetGuiPollerInstallPath();
			var dirInfo = directoryInfoFactory.Create(guiPollerInstallPath);
			return dirInfo.Exists;
		}
	}
}
