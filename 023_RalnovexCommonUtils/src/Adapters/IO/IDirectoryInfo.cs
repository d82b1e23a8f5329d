/*
 * Describes one directory that can be created, deleted, checked for existence, and searched by
 * pattern for files or subdirectories.
 */
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IDirectoryInfo
    {
        void Create();

        void Delete(bool recursive);

        bool Exists { get; }

        /// <summary>
        /// Unless told otherwise, the search covers only the top directory, and files come back as
        /// IFileInfo objects.
        /// </summary>
        IFileInfo[] GetFiles(string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly);

        string[] FindDirectories(string searchPattern, SearchOption searchOption);
    }

}
