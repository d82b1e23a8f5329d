/*
 * Two credential contracts for gateway HTTP traffic, both extending ICredentials with a SyncRoot
 * lock object and a CredentialsChanged event. The first keeps activation codes and cookies per
 * request URI and reports whether a URI can be authenticated. The second holds a single activation
 * code and an HMAC key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using Ralnovex.Agent.Security;

namespace Ralnovex.Agent.Framework.Gateway {
    interface IGatewayCredentials : ICredentials {
        object SyncRoot { get; }

        event EventHandler CredentialsChanged;

        void SetActivationCode(Uri uri, ActivationCode code);

        void SetCookies(
            Uri requestUri,
            IEnumerable<CookieHeaderValue> cookieHeaders);

        IReadOnlyCollection<CookieHeaderValue> GetCookies(Uri requestUri);
        bool CanAuthenticate(Uri requestUri);
        ActivationCode GetActivationCode(Uri requestUri);
    }

    interface IGatewayHmacCredentials : ICredentials {
        object SyncRoot { get; }

        event EventHandler CredentialsChanged;

        void SetActivationCode(ActivationCode code);
        void SetCredentials(byte[] key);
        byte[] HMACKey { get; }
        ActivationCode ActivationCode { get; }
    }
}
