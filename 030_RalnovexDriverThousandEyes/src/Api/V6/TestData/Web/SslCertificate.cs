/*
 * One certificate from an HTTP server result. The validity bounds stay as raw strings, while the
 * days until expiry and whether the fetch date fell within the range are typed values.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web
{
    public sealed class SslCertificate
    {
        public int DaysUntilExpiry { get; set; }

        public bool FetchDateInValidCertDateRange { get; set; }

        public string IssuerName { get; set; }

        public string NotValidAfter { get; set; }

        public string NotValidBefore { get; set; }

        public string[] SubjectAltNames { get; set; }

        public string SubjectName { get; set; }
    }
}
