/*
 * Supplies DeflateStream wrappers under the "deflate" content encoding for Compressor. Both open
 * with leaveOpen set, so the wrapped stream survives disposal and Compressor can rewind the
 * output.
 */
using System.IO;
using System.IO.Compression;

namespace Ralnovex.Agent.Modules.Poller.TProxy.Compression {
    internal sealed class DeflateCompressor: Compressor
    {
        public override CompressionType CompressionType => CompressionType.Deflate;

        public override string ContentEncoding => "deflate";

        protected override Stream CreateCompressionStream(Stream output) =>
            new DeflateStream(output, CompressionMode.Compress, true);

        protected override Stream CreateDecompressionStream(Stream input) =>
            new DeflateStream(input, CompressionMode.Decompress, true);
    }
}
