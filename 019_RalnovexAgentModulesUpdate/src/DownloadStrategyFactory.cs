using System;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Creates the strategy that downloads packages of a URI scheme into a folder under the root.
    /// </summary>
    public sealed class DownloadStrategyFactory : IDownloadStrategyFactory
    {
        private readonly string root;

        public DownloadStrategyFactory(string root)
        {
            if (string.IsNullOrEmpty(root)) throw new ArgumentNullException("root");

            this.root = root;
        }

        /// <exception cref="NotSupportedException">The scheme is not http, https or file.</exception>
        public IDownloadStrategy Create(string scheme)
        {
            if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeFile)
            {
                return new WebRequestDownloadStrategy(root);
            }

            throw new NotSupportedException("Packages cannot be downloaded by " + scheme);
        }
    }
}
