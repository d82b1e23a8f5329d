/*
 * Shared engine for HTTP content encoding: a subclass names the encoding and supplies the wrapping
 * compression and decompression streams, and this class pumps bytes through them. Each HTTP method
 * reads the content as a stream, then a ContinueWith continuation runs Compress or Decompress
 * synchronously into a MemoryStream and rewinds it. The result is wrapped in a new StreamContent
 * with the old content headers copied over. Content-Length and Content-Encoding are then corrected
 * and the old content is disposed. The whole body is buffered in memory in both directions.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.Poller.TProxy.Compression {
    using System.Collections.Generic;

    public abstract class Compressor: ICompressor {
        public abstract CompressionType CompressionType { get; }

        public abstract string ContentEncoding { get; }

        protected abstract Stream CreateCompressionStream(Stream output);
        protected abstract Stream CreateDecompressionStream(Stream input);

        /// <summary>
        /// Private helper that validates both streams, then copies source into the compressing
        /// wrapper in fixed chunks. The token is checked between chunks, so a cancellation part way
        /// leaves destination holding partial output.
        /// </summary>
        void Compress(Stream source, Stream destination, CancellationToken cancellationToken)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (destination is null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (!source.CanRead)
            {
                throw new IOException("Cannot read from source stream.");
            }

            if (!destination.CanWrite)
            {
                throw new IOException("Cannot write to destination stream.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Disposing the wrapper flushes its final block into destination. The subclasses open
            // it with leaveOpen, so destination stays open and can be rewound afterwards.
            using (var gzip = CreateCompressionStream(destination))
            {
                // 4096 × 20 = 81,920 bytes per read.
                var buffer = new byte[4096 * 20];
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    gzip.Write(buffer, 0, count);
                }
            }
        }

        /// <summary>
        /// Mirror of Compress: here the wrapper sits on the source, and decoded bytes are written
        /// to destination as they come out.
        /// </summary>
        void Decompress(
            Stream source,
            Stream destination,
            CancellationToken cancellationToken)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (destination is null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (!source.CanRead)
            {
                throw new IOException("Cannot read from source stream.");
            }

            if (!destination.CanWrite)
            {
                throw new IOException("Cannot write to destination stream.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            using (var gzip = CreateDecompressionStream(source))
            {
                var buffer = new byte[4096 * 20];
                int count;

                while ((count = gzip.Read(buffer, 0, buffer.Length)) > 0)
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    destination.Write(buffer, 0, count);
                }
            }
        }

        public Task<HttpRequestMessage> CompressHttpContentAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // ContentLength is nullable, and only a known length of zero skips the work, so
            // content of unknown length is still compressed.
            if (request.Content is null || request.Content.Headers.ContentLength is 0)
            {
                return Task.FromResult(request);
            }

            return request.Content.ReadAsStreamAsync()
                .ContinueWith(
                    task =>
                    {
                        // task.Result rethrows a failed read as an AggregateException, which
                        // faults the returned task.
                        using (var source = task.Result)
                        {
                            // A known length sets the initial capacity, e.g. 10,000 for a
                            // 10,000-byte body. An unknown length starts at 4,096, and the stream
                            // grows as needed.
                            var contentLength = (int)(request.Content.Headers.ContentLength ?? 4096);
                            var destination = new MemoryStream(contentLength);
                            
                            Compress(source, destination, cancellationToken);
                            destination.Position = 0;

                            var compressedContent = new StreamContent(destination);

                            // The copy includes the original Content-Length and Content-Encoding.
                            // The next two lines replace the length and append this encoding after
                            // any already listed.
                            foreach (var header in request.Content.Headers)
                            {
                                compressedContent.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }

                            compressedContent.Headers.ContentLength = destination.Length;
                            compressedContent.Headers.ContentEncoding.Add(ContentEncoding);

                            request.Content.Dispose();
                            request.Content = compressedContent;

                            return request;
                        }
                    },
                    cancellationToken);
        }

        public Task<HttpResponseMessage>
            DecompressHttpContentAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (response.Content is null || response.Content.Headers.ContentLength is 0)
            {
                // With nothing to decode, the encoding label is still removed so the response no
                // longer claims to be compressed.
                response.Content?.Headers.ContentEncoding.Remove(ContentEncoding);

                return Task.FromResult(response);
            }

            return response.Content.ReadAsStreamAsync()
                .ContinueWith(
                    task =>
                    {
                        using (var source = task.Result)
                        {
                            // Capacity guess of four times the compressed size when the stream
                            // can seek; otherwise the MemoryStream grows as needed.
                            var destination = source.CanSeek ? new MemoryStream((int)source.Length * 4) : new MemoryStream();

                            Decompress(source, destination, cancellationToken);
                            destination.Position = 0;

                            var decompressedContent = new StreamContent(destination);

                            foreach (var header in response.Content.Headers)
                            {
                                decompressedContent.Headers.TryAddWithoutValidation(header.Key, header.Value);
                            }

                            decompressedContent.Headers.ContentLength = destination.Length;
                            // Removed after the header copy so the new content no longer carries
                            // this encoding, while any other listed encodings remain.
                            decompressedContent.Headers.ContentEncoding.Remove(ContentEncoding);
                            
                            response.Content.Dispose();
                            response.Content = decompressedContent;

                            return response;
                        }
                    },
                    cancellationToken);
        }
        /// <summary>
        /// Decodes the content and returns it as text instead of replacing a message's content. The
        /// content passed in is disposed, so the caller must not read it afterwards.
        /// </summary>
        public Task<string> DecompressHttpContentAsync(HttpContent responseContent, CancellationToken cancellationToken)
        {
            if (responseContent is null)
            {
                throw new ArgumentNullException(nameof(responseContent));
            }

            // Null content throws here, and unknown length goes on to decode. Only a known zero
            // length short-circuits, returning an empty JSON object string.
            if (responseContent.Headers.ContentLength is 0)
            {
                responseContent?.Headers.ContentEncoding.Remove(ContentEncoding);

                return Task.FromResult("{}"); //No point decompressing when there is no content.
            }

            return responseContent.ReadAsStreamAsync()
                .ContinueWith(task =>
                {
                    using (var source = task.Result)
                    {

                        // Capacity is four times the Content-Length, or 512 when the length is
                        // unknown, so 1,000 compressed bytes start with a 4,000-byte buffer.
                        MemoryStream decompressedStream = new MemoryStream(((int?)(responseContent.Headers?.ContentLength) ?? 128) * 4);
                        Decompress(source, decompressedStream, cancellationToken);
                        decompressedStream.Position = 0;

                        var streamContent = new StreamContent(decompressedStream);
                        // Blocks on the read inside the continuation. No headers are copied onto
                        // this content, so no charset from the original response takes part in
                        // decoding.
                        var responseAsString = streamContent.ReadAsStringAsync().GetAwaiter().GetResult();

                        responseContent.Dispose();
                        responseContent = streamContent;
                        return responseAsString;
                    }
                }, cancellationToken);
        }
    }
}
