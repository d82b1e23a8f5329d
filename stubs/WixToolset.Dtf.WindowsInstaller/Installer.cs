// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry). Linux has no Windows
// Installer: a package (.msi, read with msitools) is installed the way its own tables say. Its
// files are laid down in the folders of its Directory table (a folder named on the command line,
// such as INSTALLFOLDER="...", is taken as given; TARGETDIR defaults to Programs under
// CommonApplicationData), the services of its ServiceInstall table are recorded under
// HKLM\SYSTEM\CurrentControlSet\Services (as the service manager's stand-in reads them), and the
// product under ...\Installer\Products\{ProductCode} (see ProductInstallation), with the package
// cached under CommonApplicationData\Installer as its LocalPackage. REMOVE=ALL undoes that. No
// installation here needs a reboot.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WixToolset.Dtf.WindowsInstaller
{
    public static class Installer
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private static readonly string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static InstallUIOptions internalUI = InstallUIOptions.Default;

        /// <summary>
        /// Always false in this stub, whereas the library's property reports whether an
        /// installation since the process began asked for a reboot.
        /// </summary>
        public static bool RebootRequired => false;

        /// <summary>
        /// Here the level is only stored and handed back, and nothing in this stub reads it, while
        /// the library passes it to Windows Installer to set the UI of later installations.
        /// </summary>
        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            var previous = internalUI;
            internalUI = uiOptions;
            return previous;
        }

        /// <summary>
        /// The library asks Windows Installer to check the package, but this stub only tests that
        /// the file exists and that msiinfo can export its Property table.
        /// </summary>
        public static bool VerifyPackage(string packagePath)
        {
            return Package.IsPackage(packagePath);
        }

        /// <summary>
        /// ignoreMachineState is ignored here, and the Session that comes back gives only the
        /// package's Property and Feature tables rather than a live installer session.
        /// </summary>
        public static Session OpenPackage(string packagePath, bool ignoreMachineState)
        {
            if (!Package.IsPackage(packagePath))
            {
                throw new InstallerException(1619, "This installation package could not be opened: " + packagePath);
            }

            return new Session(packagePath);
        }

        /// <summary>
        /// Installs the package, or with REMOVE=ALL removes its product; the command line holds
        /// NAME=value properties (a value with spaces in double quotes). As Windows Installer's
        /// service does, the installation runs in a process of its own (this assembly's Main), so
        /// that the calling process takes in the registry keys it writes as another process's.
        /// </summary>
        public static void InstallProduct(string packagePath, string commandLine)
        {
            var start = new ProcessStartInfo("mono", "\"" + typeof(Installer).Assembly.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.WriteLine(packagePath);
                process.StandardInput.WriteLine(commandLine ?? string.Empty);
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    var parts = error.Split(new[] { ' ' }, 2);
                    throw new InstallerException(int.TryParse(parts[0], out var code) ? code : 1603, parts.Length > 1 ? parts[1].Trim() : error);
                }
            }
        }

        private static int Main()
        {
            try
            {
                Run(Console.ReadLine(), Console.ReadLine());
                return 0;
            }
            catch (InstallerException exception)
            {
                Console.Error.Write(exception.ErrorCode + " " + exception.Message);
                return 1;
            }
            catch (Exception exception)
            {
                Console.Error.Write("1603 " + exception);
                return 1;
            }
        }

        private static void Run(string packagePath, string commandLine)
        {
            var properties = Regex.Matches(commandLine ?? string.Empty, "(\\w+)=(\"([^\"]*)\"|\\S*)").Cast<Match>()
                .ToDictionary(match => match.Groups[1].Value, match => match.Groups[3].Success ? match.Groups[3].Value : match.Groups[2].Value);
            using (var session = OpenPackage(packagePath, true))
            {
                var productCode = session.GetProductProperty("ProductCode");
                if (properties.TryGetValue("REMOVE", out var remove) && remove == "ALL")
                {
                    Remove(productCode);
                    return;
                }

                if (new ProductInstallation(productCode).IsInstalled)
                {
                    Remove(productCode);
                }

                Install(packagePath, session, productCode, properties);
            }
        }

        private static void Install(string path, Session session, string productCode, Dictionary<string, string> properties)
        {
            var directories = Package.Table(path, "Directory").ToDictionary(row => row["Directory"]);
            var components = Package.Table(path, "Component").ToDictionary(row => row["Component"]);
            var target = properties.TryGetValue("TARGETDIR", out var targetDir) ? targetDir : Path.Combine(dataFolder, "Programs");

            string Resolve(string directory, string root, bool asSet)
            {
                if (asSet && properties.TryGetValue(directory, out var folder))
                {
                    return folder;
                }

                var row = directories[directory];
                var parent = row["Directory_Parent"];
                if (string.IsNullOrEmpty(parent) || parent == directory)
                {
                    return root;
                }

                var name = LongName(row["DefaultDir"].Split(':')[0]);
                return name == "." ? Resolve(parent, root, asSet) : Path.Combine(Resolve(parent, root, asSet), name);
            }

            var extracted = Path.Combine(Path.GetTempPath(), "msi-" + Guid.NewGuid().ToString("N"));
            var files = new Dictionary<string, string>();
            try
            {
                Package.Extract(path, extracted);
                foreach (var file in Package.Table(path, "File"))
                {
                    var directory = components[file["Component_"]]["Directory_"];
                    var name = LongName(file["FileName"]);
                    var destination = Path.Combine(Resolve(directory, target, true), name);
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(Path.Combine(extracted, Resolve(directory, string.Empty, false), name), destination, true);
                    files.Add(file["File"], destination);
                }
            }
            finally
            {
                if (Directory.Exists(extracted))
                {
                    Directory.Delete(extracted, true);
                }
            }

            var services = new List<string>();
            foreach (var service in Package.Table(path, "ServiceInstall"))
            {
                using (var key = Registry.LocalMachine.CreateSubKey(ServicesKey + @"\" + service["Name"]))
                {
                    key.SetValue("ServiceName", service["Name"]);
                    key.SetValue("ImagePath", files[components[service["Component_"]]["KeyPath"]]);
                    key.SetValue("DisplayName", service["DisplayName"]);
                    key.SetValue("Start", int.Parse(service["StartType"], CultureInfo.InvariantCulture));
                }

                services.Add(service["Name"]);
            }

            var cache = Path.Combine(dataFolder, "Installer", productCode + ".msi");
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            File.Copy(path, cache, true);
            using (var key = Registry.LocalMachine.CreateSubKey(ProductInstallation.ProductsKey + @"\" + productCode))
            {
                key.SetValue("ProductName", session.GetProductProperty("ProductName"));
                key.SetValue("VersionString", session.GetProductProperty("ProductVersion"));
                key.SetValue("Publisher", session.GetProductProperty("Manufacturer"));
                key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                key.SetValue("InstallLocation", directories.ContainsKey("INSTALLFOLDER") ? Resolve("INSTALLFOLDER", target, true) : target);
                key.SetValue("LocalPackage", cache);
                key.SetValue("Files", files.Values.ToArray(), RegistryValueKind.MultiString);
                key.SetValue("Services", services.ToArray(), RegistryValueKind.MultiString);
            }
        }

        private static void Remove(string productCode)
        {
            var product = ProductInstallation.ProductsKey + @"\" + productCode;
            string[] files, services;
            string package;
            using (var key = Registry.LocalMachine.OpenSubKey(product))
            {
                if (key == null)
                {
                    throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
                }

                files = key.GetValue("Files") as string[] ?? new string[0];
                services = key.GetValue("Services") as string[] ?? new string[0];
                package = key.GetValue("LocalPackage") as string;
            }

            foreach (var file in files.Where(File.Exists))
            {
                File.Delete(file);
            }

            // Folders the files leave empty go with them.
            foreach (var folder in files.Select(Path.GetDirectoryName).Distinct().OrderByDescending(folder => folder.Length))
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
            }

            foreach (var service in services)
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + @"\" + service, false);
            }

            if (package != null && package.StartsWith(Path.Combine(dataFolder, "Installer"), StringComparison.Ordinal) && File.Exists(package))
            {
                File.Delete(package);
            }

            Registry.LocalMachine.DeleteSubKeyTree(product, false);
        }

        private static string LongName(string name)
        {
            return name.Substring(name.IndexOf('|') + 1);
        }
    }
}
