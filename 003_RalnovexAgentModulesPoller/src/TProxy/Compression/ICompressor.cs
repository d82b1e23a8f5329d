/*
 * Declares the compression choices and a contract for compressing outgoing HTTP requests and
 * decompressing HTTP responses, with each operation asynchronous and cancellable.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.Poller.TProxy.Compression
{
   public enum CompressionType
   {
      /// <summary>
      /// No compression.
      /// </summary>
      None,

      /// <summary>
      /// gzip compression.
      /// </summary>
      GZip,

      /// <summary>
      /// "Deflate" compression.
      /// </summary>
      Deflate,
   }

   public interface ICompressor
   {
      CompressionType CompressionType { get; }

      string ContentEncoding { get; }

      Task<HttpRequestMessage> CompressHttpContentAsync(HttpRequestMessage request, CancellationToken cancellationToken);

      Task<HttpResponseMessage> DecompressHttpContentAsync(HttpResponseMessage response, CancellationToken cancellationToken);

      /// <summary>
      /// Unlike the overload above, this takes only the content and yields the decompressed body as
      /// a string instead of a message.
      /// </summary>
      Task<string> DecompressHttpContentAsync(HttpContent responseContent, CancellationToken cancellationToken);
   }
}
