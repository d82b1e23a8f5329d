namespace Ralnovex.Driver.Security
{
    /// <summary>
    /// Interface for SSL certificate related information that determines requirements for
    /// communicating with the servers.
    /// </summary>
    public interface ICertificateSettings
    {
        /// <summary>
        /// The expected certificate thumbprint for the server.
        /// </summary>
        string Thumbprint { get; set; }
        bool IgnoreCertificateErrors { get; set; }
    }
}
