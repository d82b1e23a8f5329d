/*
 * Carries an HTTP response to event handlers; the constructor rejects null, so handlers can read
 * Response without checking it.
 */
using System;
using System.Net.Http;

namespace Ralnovex.Agent.Framework.Gateway
{
    internal sealed class ResponseReceivedEventArgs : EventArgs
    {
        public ResponseReceivedEventArgs(HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            this.Response = response;
        }

        public HttpResponseMessage Response { get; private set; }
    }
}
