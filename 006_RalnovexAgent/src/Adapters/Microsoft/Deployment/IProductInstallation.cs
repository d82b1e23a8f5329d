/*
 * Read-only contract describing one product: identity codes, names, versions, publisher and
 * registration details, install paths and date, help and update links, and elevation and patching
 * flags. The Advertised members form a set separate from the installed ones, alongside the
 * IsAdvertised and IsInstalled flags. Instances come from IProductInstallationFactory.
 */
using System;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public interface IProductInstallation {
        string AdvertisedLanguage { get; }
        string AdvertisedPackageCode { get; }
        string AdvertisedPackageName { get; }
        bool AdvertisedPerMachine { get; }
        string AdvertisedProductIcon { get; }
        string AdvertisedProductName { get; }
        string AdvertisedTransforms { get; }
        Version AdvertisedVersion { get; }
        string HelpLink { get; }
        string HelpTelephone { get; }
        DateTime InstallDate { get; }
        string InstallLocation { get; }
        string InstallSource { get; }
        bool IsAdvertised { get; }
        bool IsElevated { get; }
        bool IsInstalled { get; }
        string LocalPackage { get; }
        bool PrivilegedPatchingAuthorized { get; }
        string ProductCode { get; }
        string ProductId { get; }
        string ProductName { get; }
        Version ProductVersion { get; }
        string Publisher { get; }
        string RegCompany { get; }
        string RegOwner { get; }
        /// <summary>
        /// Looks up any other product property by name, beyond the typed members above.
        /// </summary>
        string this[string propertyName] { get; }
        Uri UrlInfoAbout { get; }
        Uri UrlUpdateInfo { get; }
    }
}
