/*
 * Extends HttpStatusCodeException with a Content string given alongside status code and message;
 * unlike StatusCode, Content stays settable after construction.
 */
using System;
using System.Net;

namespace Ralnovex.Driver
{
    public class HttpContentException : HttpStatusCodeException
    {
        public HttpContentException(HttpStatusCode statusCode, string message, string content) : base(statusCode, message)
        {
            Content = content;
        }

        public HttpContentException(HttpStatusCode statusCode, string message, string content, Exception inner) : base(statusCode, message, inner)
        {
            Content = content;
        }

        public string Content { get; set; }
    }
}
