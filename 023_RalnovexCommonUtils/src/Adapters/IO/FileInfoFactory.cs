/*
 * Wraps a FileInfo for the given name; Create is virtual, so a subclass can supply another
 * IFileInfo.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public class FileInfoFactory
    {
        public virtual IFileInfo Create(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            return new FileInfoAdapter(fileInfo);
        }
    }
}
