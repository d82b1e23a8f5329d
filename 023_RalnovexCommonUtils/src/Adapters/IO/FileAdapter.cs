/*
 * Reads a whole file as text through File.ReadAllText.
 */
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public class FileAdapter : IFile
    {
        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
