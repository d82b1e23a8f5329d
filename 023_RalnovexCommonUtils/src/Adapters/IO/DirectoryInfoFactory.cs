/*
 * Builds an IDirectoryInfo for a path by creating a DirectoryInfo and wrapping it in a
 * DirectoryInfoAdapter; the directory need not exist.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public sealed class DirectoryInfoFactory : IDirectoryInfoFactory
    {
        public IDirectoryInfo Create(string path)
        {
            // Checked here so a null path fails with this argument's name.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var directoryInfo = new DirectoryInfo(path);
            return new DirectoryInfoAdapter(directoryInfo);
        }
    }
}
