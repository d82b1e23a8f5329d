/*
 * Wraps a FileInfo behind IFileInfo, forwarding each member; Directory wraps the parent in a new
 * DirectoryInfoAdapter on every access.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public sealed class FileInfoAdapter : IFileInfo
    {
        private readonly FileInfo fileInfo;

        public FileInfoAdapter(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            this.fileInfo = fileInfo;
        }

        #region IFileInfo Members

        [SecurityCritical]
        public void Delete()
        {
            fileInfo.Delete();
        }

        [SecurityCritical]
        public void MoveTo(string destinationFileName)
        {
            fileInfo.MoveTo(destinationFileName);
        }

        /// <summary>
        /// FileInfo caches its data on first read, and this adapter never calls Refresh, so Exists,
        /// Length and this time reflect that first read.
        /// </summary>
        public DateTime LastModifiedWriteTimeUtc => fileInfo.LastWriteTimeUtc;

        public IDirectoryInfo Directory => new DirectoryInfoAdapter(fileInfo.Directory);

        public bool Exists => fileInfo.Exists;

        public string FullName => fileInfo.FullName;

        public long Length => fileInfo.Length;

        public string Name => fileInfo.Name;

        /// <summary>
        /// FileInfo.OpenWrite creates the file if it is missing and does not truncate it; the
        /// caller disposes the stream.
        /// </summary>
        public Stream OpenWrite()
        {
            return fileInfo.OpenWrite();
        }

        #endregion
    }
}
