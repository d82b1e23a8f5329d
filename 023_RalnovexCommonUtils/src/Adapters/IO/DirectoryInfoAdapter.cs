/*
 * Wraps a System.IO.DirectoryInfo behind IDirectoryInfo and forwards each call to it. GetFiles
 * wraps each result in a FileInfoAdapter, so callers stay on the interface types. FindDirectories
 * returns plain path strings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryInfoAdapter : IDirectoryInfo
    {
        private readonly DirectoryInfo directoryInfo;

        /// <summary>
        /// Rejects null at once, so every later member can use the wrapped object without checks.
        /// </summary>
        public DirectoryInfoAdapter(DirectoryInfo directoryInfo)
        {
            if (directoryInfo == null)
            {
                throw new ArgumentNullException(nameof(directoryInfo));
            }

            this.directoryInfo = directoryInfo;
        }

        public void Create()
        {
            directoryInfo.Create();
        }

        public void Delete(bool recursive)
        {
            directoryInfo.Delete(recursive);
        }

        public bool Exists
        {
            get { return directoryInfo.Exists; }
        }

        /// <summary>
        /// Wraps each System.IO.FileInfo in a FileInfoAdapter in the same order as the framework
        /// returns them. If nothing matches, the result is an empty array. Only the top directory
        /// is searched unless the caller asks otherwise.
        /// </summary>
        public IFileInfo[] GetFiles(string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            var systemFileInfos = directoryInfo.GetFiles(searchPattern, searchOption);
            var fileInfos = new IFileInfo[systemFileInfos.Length];
            for (var index = 0; index < systemFileInfos.Length; index++)
            {
                fileInfos[index] = new FileInfoAdapter(systemFileInfos[index]);
            }

            return fileInfos;
        }

        /// <summary>
        /// Passes the wrapped directory's FullName to Directory.GetDirectories. The result holds
        /// full path strings, not IDirectoryInfo objects, so callers that need adapters must wrap
        /// them through a factory.
        /// </summary>
        public string[] FindDirectories(string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(directoryInfo.FullName, searchPattern, searchOption);
        }
    }
}
