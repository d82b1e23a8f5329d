using System.Net;

namespace Ralnovex.Driver.CiscoCatalyst
{
    /// <summary>
    /// Internal class used for Driver development only.
    /// </summary>
    internal class Program
    {
        #region Internal Methods

        /// <summary>
        /// The main entry point. Executes if the driver DLL is invoked directly.
        /// </summary>
        private static void Main(string[] args)
        {
            // Forces TLS 1.2 for every HTTPS call made by this process, and allows up to ten
            // concurrent connections per endpoint instead of the framework default.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 10;
        }

        #endregion
    }
}
