using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Downloads a package by the web request of its URI's scheme (http, https or file) into a
    /// folder of its own under the root.
    /// </summary>
    internal sealed class WebRequestDownloadStrategy : IDownloadStrategy
    {
        private readonly string root;
        private readonly Dictionary<Uri, string> folders = new Dictionary<Uri, string>();

        public WebRequestDownloadStrategy(string root)
        {
            this.root = root;
        }

        public Task<string> DownloadAsync(Uri uri, CancellationToken cancellationToken)
        {
            return DownloadAsync(uri, Timeout.InfiniteTimeSpan, cancellationToken);
        }

        public async Task<string> DownloadAsync(Uri uri, TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (uri == null) throw new ArgumentNullException("uri");

            var folder = Path.Combine(root, Guid.NewGuid().ToString("N"));
            var path = Path.Combine(folder, Path.GetFileName(uri.LocalPath) is var name && name.Length > 0 ? name : "package.msi");
            folders[uri] = folder;
            var request = WebRequest.Create(uri);
            using (var timeoutSource = new CancellationTokenSource(timeout))
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken))
            using (linkedSource.Token.Register(request.Abort))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    using (var response = await request.GetResponseAsync())
                    using (var content = response.GetResponseStream())
                    using (var file = File.Create(path))
                    {
                        await content.CopyToAsync(file, 81920, linkedSource.Token);
                    }
                }
                catch (Exception exception) when (exception is WebException || exception is IOException || exception is UnauthorizedAccessException)
                {
                    linkedSource.Token.ThrowIfCancellationRequested();
                    throw new DownloadException("Could not download the package " + uri, exception);
                }
            }

            return path;
        }

        /// <summary>
        /// Deletes what was downloaded from the URI; false when it could not be deleted.
        /// </summary>
        public bool Delete(Uri uri)
        {
            try
            {
                if (uri != null && folders.TryGetValue(uri, out var folder) && Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
