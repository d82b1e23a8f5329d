/*
 * Wraps a caller's stream for GZip compression on write or decompression on read. The leaveOpen
 * flag decides whether disposing the wrapper also closes the caller's stream.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Ralnovex.Common.Messaging.Msmq
{
    internal sealed class GzipCompressor : ICompressor
    {
        public Stream GetCompressionStream(Stream compressedDestination, bool leaveOpen)
        {
            if (compressedDestination == null)
            {
                throw new ArgumentNullException(nameof(compressedDestination));
            }

            // The 8192-byte buffer batches small writes before they reach GZip. The returned
            // stream must be disposed so that buffered bytes and the GZip footer reach the
            // destination.
            return new BufferedStream(new GZipStream(compressedDestination, CompressionMode.Compress, leaveOpen), 8192);
        }

        public Stream GetDecompressionStream(Stream compressedSource, bool leaveOpen)
        {
            if (compressedSource == null)
            {
                throw new ArgumentNullException(nameof(compressedSource));
            }

            return new GZipStream(compressedSource, CompressionMode.Decompress, leaveOpen);
        }
    }
}
