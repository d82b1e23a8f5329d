/*
 * Wraps a StreamWriter behind IStreamWriter, forwarding writes and flushes; it is built only
 * inside this assembly.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    internal sealed class StreamWriterAdapter : IStreamWriter
    {
        internal StreamWriterAdapter(StreamWriter streamWriter)
        {
            if (streamWriter == null)
            {
                throw new System.ArgumentNullException(nameof(streamWriter));
            }

            this.streamWriter = streamWriter;
        }
        
        #region Fields
        
        /// <summary>
        /// Owned: Dispose flushes buffered text and closes the file or stream beneath it.
        /// </summary>
        private readonly StreamWriter streamWriter;
        #endregion

        #region IStreamWriter Members

        public void Flush()
        {
            streamWriter.Flush();
        }

        public Task FlushAsync()
        {
            return streamWriter.FlushAsync();
        }

        /// <summary>
        /// Text is buffered and reaches the file after Flush, FlushAsync or Dispose.
        /// </summary>
        public void WriteLine(string value)
        {
            streamWriter.WriteLine(value);
        }

        /// <summary>
        /// The returned task must finish before another write or flush starts; StreamWriter throws
        /// on overlapping asynchronous operations.
        /// </summary>
        public Task WriteLineAsync(string value)
        {
            return streamWriter.WriteLineAsync(value);
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            streamWriter.Dispose();
        }

        #endregion
    }
}
