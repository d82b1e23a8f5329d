/*
 * Serializes an AgentLogMessage as JSON into a stream supplied by the caller, optionally
 * gzip-compressed. It then rewinds that stream and wraps it as StreamContent with an
 * application/json content type. The stream must be both writable and seekable.
 */
using Ralnovex.Log4Net.HttpLogAppender.Dto;
using Ralnovex.Log4Net.HttpLogAppender.Dtos;
using log4net.Core;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Ralnovex.Log4Net.HttpLogAppender.FileLogging;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    /// <summary>
    /// I used this class to create HttpContent from the Ralnovex Agentlogs.
    /// </summary>
    public class AppenderHttpContentFactory : IAppenderHttpContentFactory
    {
        public AppenderHttpContentFactory()
        {
            ;
        }

        public async Task<HttpContent> CreateContentStreamAsync(System.IO.Stream outputStream,  AgentLogMessage logItem, bool compressData)
        {
            HttpContent returnItem;
            if(compressData)  returnItem = await CompressedHttpContentStreamAsync(logItem, outputStream) ;
            else returnItem = await HttpContentStreamAsync(logItem, outputStream);

            returnItem.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return returnItem;
        }

        private static async Task<HttpContent> CompressedHttpContentStreamAsync(AgentLogMessage logItem, System.IO.Stream outputStream)
        {
            // leaveOpen true keeps outputStream open after the GZipStream is disposed. Disposing
            // it at the end of the using block writes the final compressed block, so the Seek must
            // come after the block closes.
            using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress, true))
            {
                await JsonSerializer.SerializeAsync(gzipStream, logItem);
            }
            outputStream.Seek(0, System.IO.SeekOrigin.Begin);
            var returnItem = new StreamContent(outputStream); 
            // The gzip Content-Encoding header tells the receiver to decompress the body before
            // parsing the JSON.
            returnItem.Headers.ContentEncoding.Add("gzip");
            return returnItem;
        }

        private static async Task<HttpContent> HttpContentStreamAsync(AgentLogMessage logItem, System.IO.Stream outputStream)
        {
            await JsonSerializer.SerializeAsync(outputStream, logItem);
            // Rewinding to position 0 makes StreamContent send the stream from its start; without
            // it, reading would begin at the end of the bytes just written.
            outputStream.Seek(0, System.IO.SeekOrigin.Begin);
            var returnItem = new StreamContent(outputStream);
            return returnItem;
        }
    }
}
