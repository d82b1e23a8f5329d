/*
 * Supplies GZipStream wrappers under the "gzip" content encoding for Compressor, opened with
 * leaveOpen so the wrapped stream stays usable after the wrapper is disposed.
 */
using System.IO;
using System.IO.Compression;

namespace Ralnovex.Agent.Modules.Poller.TProxy.Compression {
    public sealed class GZipCompressor: Compressor
    {
        public override CompressionType CompressionType => CompressionType.GZip;

        public override string ContentEncoding => "gzip";

        protected override Stream CreateCompressionStream(Stream output) =>
            new GZipStream(output, CompressionMode.Compress, true);

        protected override Stream CreateDecompressionStream(Stream input) =>
            new GZipStream(input, CompressionMode.Decompress, true);
    }
}
