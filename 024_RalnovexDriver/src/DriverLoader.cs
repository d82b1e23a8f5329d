/*
 * Loads managed driver assemblies from a folder into the current AppDomain and helps the runtime
 * bind references between them. Initialize should be called first so the AssemblyResolve handler
 * is in place before loaded drivers ask for dependencies. Load then scans for .dll and .exe files,
 * skips non-managed images and assemblies already loaded, and loads the rest from bytes together
 * with any matching .pdb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Loads driver assemblies.
	/// </summary>
	public sealed class DriverLoader: IDriverLoader
	{
		/// <summary>
		///     Initializes this instance.
		/// </summary>
		public void Initialize()
		{
			// Each call adds another subscription, so this is meant to run once; the handler
			// matters because assemblies loaded from bytes have no file location for the runtime
			// to probe from.
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
		}

		/// <summary>
		///     Loads the drivers from the application's driver library.
		/// </summary>
		/// <param name="includeSubfolders">if set to <c>true</c> [include subfolders].</param>
		public void Load(bool includeSubfolders)
		{
			// The default driver folder is the entry assembly's own directory.
			var path = GetDriverPath();
			log.InfoFormat("Loading drivers from: {0}", path);
			Load(path, includeSubfolders);
		}

		/// <summary>
		///     Loads the drivers from the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="includeSubfolders">if set to <c>true</c> [include subfolders].</param>
		public void Load(string path, bool includeSubfolders)
		{
			log.InfoFormat("Loading drivers from: {0} includeSubfolder: {1}", path, includeSubfolders);
			var pending = FindAssemblyFiles(path, includeSubfolders);

			// A snapshot list that grows as files load, so a second copy of the same assembly
			// later in the scan is skipped too.
			var loaded = AppDomain.CurrentDomain.GetAssemblies().ToList();

			foreach (var file in pending)
			{
				AssemblyName name;
				try
				{
					// Reads only the assembly identity from the file without loading it; a native
					// DLL throws BadImageFormatException and is skipped.
					name = AssemblyName.GetAssemblyName(file);
				}
				catch (BadImageFormatException)
				{
					log.InfoFormat("Skipping non-managed file: {0}", file);
					continue;
				}

				Assembly existing;
				if (loaded.TryFindExactAssembly(name, out existing))
				{
					log.InfoFormat("Assembly already loaded: {0}", file);
					continue;
				}

				var assembly = LoadAssembly(file);
				if (assembly != null)
					loaded.Add(assembly);
			}
		}

		private static string GetDriverPath()
		{
			var location = Assembly.GetEntryAssembly();
			// GetEntryAssembly can return null when the process was started from unmanaged code,
			// and Location is empty for an assembly loaded from bytes.
			if (location == null || string.IsNullOrEmpty(location.Location))
			{
				throw new DirectoryNotFoundException("Could not find driver path.");
			}

			return Path.GetDirectoryName(location.Location);
		}

		private static Assembly LoadAssembly(string path)
		{
			log.InfoFormat("Loading assembly: {0}", path);

			var assemblyData = ReadFileBytes(path);
			if (assemblyData == null)
			{
				return null;
			}

			// Symbols are looked for beside the file under the same name, e.g. Driver.dll gives
			// Driver.pdb.
			var pdb = Path.ChangeExtension(path, Extension.Pdb);
			try
			{
				var debugData = ReadFileBytes(pdb);
				var assembly = Assembly.Load(assemblyData, debugData);
				log.InfoFormat("Loaded assembly: {0}", path);
				return assembly;
			}
			catch (FileNotFoundException)
			{
				// A missing .pdb only costs debug information, so the assembly is loaded without
				// symbols.
				return Assembly.Load(assemblyData);
			}
		}

		private static IEnumerable<string> FindAssemblyFiles(string path, bool includeSubfolders)
		{
			var option = includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			// Every file is listed and then filtered by extension ignoring case, so "Driver.DLL"
			// matches too.
			return Directory.EnumerateFiles(path, Pattern.AllFiles, option)
				.Where(file => file.EndsWith(Extension.Dll, StringComparison.OrdinalIgnoreCase) ||
				               file.EndsWith(Extension.Exe, StringComparison.OrdinalIgnoreCase));
		}

		private static byte[] ReadFileBytes(string path)
		{
			return File.ReadAllBytes(path);
		}

		private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			var request = new AssemblyName(args.Name);
			var current = AppDomain.CurrentDomain.GetAssemblies();

			log.InfoFormat("Resolving assembly. RequestingAssembly: {0} Name: {1}", args.RequestingAssembly?.GetName().ToString() ?? "null", args.Name);

			Assembly existing;
			// An exact identity match is tried first; only then does it fall back to whatever
			// TryFindLatestAssembly picks from the loaded assemblies.
			if (current.TryFindExactAssembly(request, out existing))
			{
				log.InfoFormat("Found exactly match: {0}", existing.GetName());
				return existing;
			}

			Assembly latest;
			if (current.TryFindLatestAssembly(request, out latest))
			{
				log.InfoFormat("Using latest version of assembly: {0}", latest.GetName());
				return latest;
			}

			log.InfoFormat("Cannot resolve assembly: {0}", args.Name);
			// Null tells the runtime this handler could not help, so the original load failure
			// stands.
			return null;
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("DriverLoader");

		private static class Pattern
		{
			public const string AllFiles = "*.*";
		}

		private static class Extension
		{
			public const string Dll = ".dll";

			public const string Exe = ".exe";

			public const string Pdb = ".pdb";
		}
	}
}
