namespace Ralnovex.Agent {
    /// <summary>
    /// Branding names shared by path, registry and asset lookups.
    /// </summary>
    public static class Oem {

        // Old name for branding assets.
        public const string CompanyNameOld = "belvoLio";

        // New name for branding assets.
        public const string CompanyNameNew = "Ralnovex";

        public const string ProductName = "Ralnovex";

        /// <summary>
        /// Joins old company name and product, e.g. "belvoLio\Ralnovex"; changing either constant
        /// moves every path built from it.
        /// </summary>
        public const string ProductPathSegment = CompanyNameOld + @"\" + ProductName;
    }
}
