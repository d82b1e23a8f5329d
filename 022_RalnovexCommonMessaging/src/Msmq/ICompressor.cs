/*
 * Supplies wrapper streams that compress into, or decompress from, a given underlying stream.
 */
using System.IO;

namespace Ralnovex.Common.Messaging.Msmq
{
    internal interface ICompressor
    {
        Stream GetCompressionStream(Stream compressedDestination, bool leaveOpen);

        Stream GetDecompressionStream(Stream compressedSource, bool leaveOpen);
    }
}
