// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry). Linux has no Windows
// Installer: here a product is a registry key HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\
// Installer\Products\{ProductCode} whose string values are the product's installer properties
// (ProductName, VersionString, Publisher, InstallDate as yyyyMMdd, InstallLocation, LocalPackage,
// ...), as the stand-in Installer records them when it installs a package (see Installer.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace WixToolset.Dtf.WindowsInstaller
{
    public class ProductInstallation
    {
        internal const string ProductsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Products";

        public ProductInstallation(string productCode)
        {
            ProductCode = productCode ?? throw new ArgumentNullException(nameof(productCode));
        }

        /// <summary>
        /// Every product installed for the machine; productCode, when given, picks one.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetProducts(string productCode, string userSid, UserContexts context)
        {
            var products = new List<ProductInstallation>();
            // Only the machine context is searched and userSid is ignored, so per-user products
            // never appear in this stub, unlike DTF, which enumerates the user contexts it is
            // given through Windows Installer.
            if ((context & UserContexts.Machine) == 0)
            {
                return products;
            }

            using (var key = Registry.LocalMachine.OpenSubKey(ProductsKey))
            {
                foreach (var code in key?.GetSubKeyNames() ?? new string[0])
                {
                    if (productCode == null || string.Equals(productCode, code, StringComparison.OrdinalIgnoreCase))
                    {
                        products.Add(new ProductInstallation(code));
                    }
                }
            }

            return products;
        }

        public string ProductCode { get; }

        /// <summary>
        /// The named installer property of the product, or an empty string.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(ProductsKey + @"\" + ProductCode))
                {
                    return key?.GetValue(propertyName) as string ?? string.Empty;
                }
            }
        }

        public bool IsInstalled => this["ProductName"].Length > 0;

        /// <summary>
        /// This and the next three flags are fixed values in this stub for every product, unlike
        /// DTF, which asks Windows Installer for each product's state.
        /// </summary>
        public bool IsAdvertised => false;

        public bool IsElevated => true;

        public bool PrivilegedPatchingAuthorized => false;

        public bool AdvertisedPerMachine => true;

        public string AdvertisedLanguage => this["Language"];

        public string AdvertisedPackageCode => this["PackageCode"];

        public string AdvertisedPackageName => this["PackageName"];

        public string AdvertisedProductIcon => this["ProductIcon"];

        public string AdvertisedProductName => ProductName;

        public string AdvertisedTransforms => this["Transforms"];

        public Version AdvertisedVersion => ProductVersion;

        public string HelpLink => this["HelpLink"];

        public string HelpTelephone => this["HelpTelephone"];

        public DateTime InstallDate
        {
            get
            {
                DateTime.TryParseExact(this["InstallDate"], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date);
                return date;
            }
        }

        public string InstallLocation => this["InstallLocation"];

        public string InstallSource => this["InstallSource"];

        public string LocalPackage => this["LocalPackage"];

        public string ProductId => this["ProductID"];

        public string ProductName => this["ProductName"];

        public Version ProductVersion => Version.TryParse(this["VersionString"], out var version) ? version : null;

        public string Publisher => this["Publisher"];

        public string RegCompany => this["RegCompany"];

        public string RegOwner => this["RegOwner"];

        public Uri UrlInfoAbout => Uri.TryCreate(this["URLInfoAbout"], UriKind.Absolute, out var uri) ? uri : null;

        public Uri UrlUpdateInfo => Uri.TryCreate(this["URLUpdateInfo"], UriKind.Absolute, out var uri) ? uri : null;
    }
}
