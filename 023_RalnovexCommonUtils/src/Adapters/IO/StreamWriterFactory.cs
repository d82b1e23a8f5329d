/*
 * Opens a file for writing text in the given encoding. With append true it adds to an existing
 * file; otherwise the file is overwritten, and a missing file is created.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public class StreamWriterFactory
    {
        #region IStreamWriterFactory Members

        public virtual IStreamWriter Create(string path, bool append, Encoding encoding)
        {
            var streamWriter = new StreamWriter(path, append, encoding);
            return new StreamWriterAdapter(streamWriter);
        }

        #endregion
    }
}
