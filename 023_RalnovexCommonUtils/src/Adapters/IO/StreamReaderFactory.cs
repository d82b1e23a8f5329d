/*
 * Creates IStreamReader adapters over a stream. Both overloads keep byte order mark detection on,
 * so a mark in the data overrides the default UTF-8 or the given encoding.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public class StreamReaderFactory
    {
        #region IStreamReaderFactory Members

        public virtual IStreamReader Create(Stream stream)
        {
            var streamReader = new StreamReader(stream);
            return new StreamReaderAdapter(streamReader);
        }

        public virtual IStreamReader Create(Stream stream, Encoding encoding)
        {
            var streamReader = new StreamReader(stream, encoding);
            return new StreamReaderAdapter(streamReader);
        }

        #endregion
    }
}
