/*
 * An exception carrying an HttpStatusCode with its message and optional inner exception.
 */
using System;
using System.Net;

namespace Ralnovex.Driver
{
    public class HttpStatusCodeException : Exception
    {
        /// <summary>
        /// Constructors without a status code chain to the ones below with BadRequest (400).
        /// </summary>
        public HttpStatusCodeException(string message) : this(HttpStatusCode.BadRequest, message)
        {
        }

        public HttpStatusCodeException(string message, Exception innerException) : this(
            HttpStatusCode.BadRequest, message, innerException)
        {
        }

        public HttpStatusCodeException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCodeException(HttpStatusCode statusCode, string message, Exception inner) : base(message, inner)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Get-only, so the code is fixed once constructed.
        /// </summary>
        public HttpStatusCode StatusCode { get; }
    }
}
