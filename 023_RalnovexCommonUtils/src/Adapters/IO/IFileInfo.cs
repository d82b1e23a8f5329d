using System;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IFileInfo
    {
        void Delete();

        void MoveTo(string destinationFileName);

        DateTime LastModifiedWriteTimeUtc { get; }

        IDirectoryInfo Directory { get; }

        bool Exists { get; }

        string FullName { get; }

        long Length { get; }

        string Name { get; }

        Stream OpenWrite();
    }
}
