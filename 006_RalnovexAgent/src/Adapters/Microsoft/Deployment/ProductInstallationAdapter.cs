/*
 * Presents an installed Windows Installer product through IProductInstallation. Each property is
 * read from the wrapped ProductInstallation on every access, with nothing cached, so values
 * reflect the installer's state at the time of the read. The wrapped product is required and fixed
 * at construction.
 */
using System;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public sealed class ProductInstallationAdapter : IProductInstallation {
        private readonly ProductInstallation product;

        public ProductInstallationAdapter(ProductInstallation product) {
            // A null product throws ArgumentNullException here, so no later property read meets a
            // null field.
            this.product = product ?? throw new ArgumentNullException(nameof(product));
        }

        public string AdvertisedLanguage => product.AdvertisedLanguage;
        public string AdvertisedPackageCode => product.AdvertisedPackageCode;
        public string AdvertisedPackageName => product.AdvertisedPackageName;
        public bool AdvertisedPerMachine => product.AdvertisedPerMachine;
        public string AdvertisedProductIcon => product.AdvertisedProductIcon;
        public string AdvertisedProductName => product.AdvertisedProductName;
        public string AdvertisedTransforms => product.AdvertisedTransforms;
        public Version AdvertisedVersion => product.AdvertisedVersion;
        public string HelpLink => product.HelpLink;
        public string HelpTelephone => product.HelpTelephone;
        /// <summary>
        /// Dates, versions and links come back already typed as DateTime, Version and Uri by the
        /// wrapped object, not as raw strings.
        /// </summary>
        public DateTime InstallDate => product.InstallDate;
        public string InstallLocation => product.InstallLocation;
        public string InstallSource => product.InstallSource;
        public bool IsAdvertised => product.IsAdvertised;
        public bool IsElevated => product.IsElevated;
        public bool IsInstalled => product.IsInstalled;
        public string LocalPackage => product.LocalPackage;
        public bool PrivilegedPatchingAuthorized => product.PrivilegedPatchingAuthorized;
        public string ProductCode => product.ProductCode;
        public string ProductId => product.ProductId;
        public string ProductName => product.ProductName;
        public Version ProductVersion => product.ProductVersion;
        public string Publisher => product.Publisher;
        public string RegCompany => product.RegCompany;
        public string RegOwner => product.RegOwner;
        /// <summary>
        /// The indexer reads any product property by name, passing the name through unchanged, for
        /// values that have no dedicated property here.
        /// </summary>
        public string this[string propertyName] => product[propertyName];
        public Uri UrlInfoAbout => product.UrlInfoAbout;
        public Uri UrlUpdateInfo => product.UrlUpdateInfo;
    }
}
