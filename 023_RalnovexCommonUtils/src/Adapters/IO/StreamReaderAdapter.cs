/*
 * Wraps a StreamReader behind IStreamReader; the constructor is internal, so only this assembly,
 * such as StreamReaderFactory, builds it.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    internal sealed class StreamReaderAdapter : IStreamReader
    {
        internal StreamReaderAdapter(StreamReader streamReader)
        {
            if (streamReader == null)
            {
                throw new System.ArgumentNullException(nameof(streamReader));
            }

            this.streamReader = streamReader;
        }

        #region Fields
        
        private readonly StreamReader streamReader;

        #endregion

        #region IStreamReader Members

        public bool EndOfStream => streamReader.EndOfStream;

        /// <summary>
        /// Returns null at the end of the stream.
        /// </summary>
        public Task<string> ReadLineAsync()
        {
            return streamReader.ReadLineAsync();
        }

        public string ReadToEnd()
        {
            return streamReader.ReadToEnd();
        }

        #endregion
        
        #region IDisposable Members

        /// <summary>
        /// Close and Dispose both release the reader and, by StreamReader's default, the underlying
        /// stream; calling one after the other is harmless.
        /// </summary>
        public void Close()
        {
            streamReader.Close();
        }

        public void Dispose()
        {
            streamReader.Dispose();
        }

        #endregion
    }
}
