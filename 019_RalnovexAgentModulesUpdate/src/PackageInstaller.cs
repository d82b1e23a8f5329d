using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Ralnovex.Agent.Adapters.Microsoft.Deployment;
using log4net;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Installs and verifies Windows Installer packages and returns information about the packages.
    /// </summary>
    public class PackageInstaller : IPackageInstaller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IInstaller installer;
        private readonly IProductInstallationFactory productInstallationFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageInstaller"/> class.
        /// </summary>
        public PackageInstaller()
            : this(new InstallerAdapter(), new ProductInstallationFactory())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageInstaller"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="productInstallationFactory">
        /// The product installation factory.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="installer"/> is a <see langword="null"/> reference -or-
        /// <paramref name="productInstallationFactory"/> is a <see langword="null"/> reference.
        /// </exception>
        public PackageInstaller(IInstaller installer, IProductInstallationFactory productInstallationFactory)
        {
            if (installer == null)
            {
                throw new ArgumentNullException("installer");
            }

            if (productInstallationFactory == null)
            {
                throw new ArgumentNullException("productInstallationFactory");
            }

            this.installer = installer;
            this.productInstallationFactory = productInstallationFactory;

            // Set once here, so every install and uninstall through this instance runs with no
            // Windows Installer UI inside the service.
            this.installer.SetInternalUI(InstallUIOptions.Silent);
        }

        /// <summary>
        /// Gets the product name of the package located at <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The product name of the installable package located at <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// <paramref name="path"/> does not point to an Windows Installer (.<c>msi</c>) file.
        /// </exception>
        public string GetProductName(string path)
        {
            // Throws before any session is opened when the path is null, empty or not a package.
            VerifyPackage(path);

            using (var session = installer.OpenPackage(path, true))
            {
                // The updater factory matches this value against the module and agent naming
                // patterns.
                return session.GetProductProperty("ProductName");
            }
        }

        /// <summary>
        /// Gets the product version of the package located at <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The product version of the installable package located at <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// <paramref name="path"/> does not point to an Windows Installer (.<c>msi</c>) file.
        /// </exception>
        public Version GetProductVersion(string path)
        {
            VerifyPackage(path);

            using (var session = installer.OpenPackage(path, true))
            {
                // Version.Parse throws on a value with fewer than two or more than four parts. A
                // three-part ProductVersion such as "2.1.0" gives Revision -1, so it compares
                // unequal to 2.1.0.0.
                return Version.Parse(session.GetProductProperty("ProductVersion"));
            }
        }

        /// <summary>
        /// Installs the package with path provided.
        /// </summary>
        /// <param name="path">Path of the package to install</param>
        /// <param name="properties">Additional properties to be passed to the package</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// Something went wrong during installation -or- <paramref name="path"/> does not point to an
        /// WIndows Installer (.<c>.msi</c>) file.
        /// </exception>
        public void Install(string path, params InstallerProperty[] properties)
        {
            // Refused up front because the check after InstallProduct below treats any pending
            // reboot as caused by this package.
            if (installer.RebootRequired)
            {
                throw new InstallerException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The system need to be rebooted before the package '{0}' can be installed.",
                        path));
            }

            VerifyPackage(path);

            // Installed state is decided by the package's ProductCode, not its path. The same
            // product from a copied file is refused too.
            if (IsInstalled(path))
            {
                throw new InstallerException(
                    string.Format(CultureInfo.InvariantCulture, "Package '{0}' is already installed.", path));
            }

            // The per-machine properties always come first. A null properties array is treated as
            // empty.
            var actualProperties = InstallerProperty.InstallPerMachine.Concat(properties ?? new InstallerProperty[0]);

            var commandLine = InstallerProperty.ToString(actualProperties);

            log.InfoFormat("Installing package: {0}", path);
            log.InfoFormat("Command line: {0}", commandLine);

            installer.InstallProduct(path, commandLine);

            log.Info("Installed package.");

            // If the install leaves a reboot pending, the package is removed again and the install
            // is reported as failed.
            if (installer.RebootRequired)
            {
                log.Error("Installation would require reboot.");

                Uninstall(path);

                throw new InstallerException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Package '{0}' would require a reboot. The installation has been rolled back.",
                        path));
            }
        }

        /// <summary>
        /// Determines whether the specified package is installed.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// <see langword="true"/> if the specified package is installed; otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// <paramref name="path"/> does not point to an Windows Installer (.<c>msi</c>) file.
        /// </exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "object", Justification = "The msiInstalled context is installed.")]
        public bool IsInstalled(string path)
        {
            VerifyPackage(path);

            // ProductCode identifies the product wherever the .msi file lies.
            var productCode = GetProductCode(path);

            var product = productInstallationFactory.Create(productCode);

            return product.IsInstalled;
        }

        /// <summary>
        /// Uninstalls the package with path provided.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// Something went wrong during uninstallation. -or- <paramref name="path"/> does not
        /// point to an Windows Installer (.<c>msi</c>) file.
        /// </exception>
        public void Uninstall(string path)
        {
            VerifyPackage(path);

            log.InfoFormat("Uninstalling package: {0}", path);

            // REMOVE=ALL is the Windows Installer property that removes every feature. The path
            // must still point to a valid package, since it was verified above.
            installer.InstallProduct(path, "REMOVE=ALL");

            log.Info("Uninstalled package.");
        }

        /// <summary>
        /// Verifies the <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="path"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is an empty string.
        /// </exception>
        /// <exception cref="InstallerException">
        /// <paramref name="path"/> does not point to an Windows Installer (.<c>msi</c>) file.
        /// </exception>
        public void VerifyPackage(string path)
        {
            // Every public member that takes a path calls this first. Null, empty and non-package
            // paths fail with distinct exception types.
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("'path' cannot be an empty string.", "path");
            }

            if (!installer.VerifyPackage(path))
            {
                throw new InstallerException(
                    string.Format(CultureInfo.InvariantCulture, "The file is not a valid package: '{0}'", path));
            }
        }

        private string GetProductCode(string path)
        {
            using (var session = installer.OpenPackage(path, true))
            {
                return session.GetProductProperty("ProductCode");
            }
        }
    }
}
