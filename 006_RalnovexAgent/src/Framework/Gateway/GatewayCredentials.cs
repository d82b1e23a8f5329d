/*
 * Holds gateway credentials restored through binary serialization and answers only with the
 * deserialized activation code. The serialization constructor reads the stored values and requires
 * every stored cookie string to parse as a cookie header, wrapping any failure in a
 * SerializationException. Apart from GetActivationCode and the ICredentials lookup, every member
 * throws NotSupportedException, including the CredentialsChanged accessors, SyncRoot and
 * GetObjectData. An instance can therefore be deserialized and read but not modified, subscribed
 * to or serialized again.
 */
using Ralnovex.Agent.Security;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security;

namespace Ralnovex.Agent.Framework.Gateway {
    /// <summary>
    /// Represents gateway authentication credentials.
    /// </summary>
    [Serializable]
    public sealed class GatewayCredentials : IGatewayCredentials, ISerializable {
        private readonly ActivationCode activationCode;

        public object SyncRoot => throw new NotSupportedException();

        /// <seealso cref="IGatewayCredentials.CredentialsChanged"/>
        public event EventHandler CredentialsChanged {
            add {
                throw new NotSupportedException();
            }
            remove {
                throw new NotSupportedException();
            }
        }

        private GatewayCredentials(SerializationInfo info, StreamingContext context) {
            try {
                var uri = info.GetValue<Uri>("activationCodeUri");
                activationCode = info.GetValue<ActivationCode>("activationCode");

                // A null cookie array is accepted; a single unparsable entry fails the whole
                // deserialization.
                var cookieStrings = info.GetValue<string[]>("cookies");
                if (cookieStrings != null) {
                    foreach (string c in cookieStrings) {
                        if (!CookieHeaderValue.TryParse(c, out _)) {
                            throw new FormatException("Could not parse gateway credentials.");
                        }
                    }
                }

                var cookiesUri = info.GetValue<Uri>("cookiesUri");
            } catch (Exception e) {
                // Callers see one exception type whichever stored value failed to read or parse.
                throw new SerializationException("Failed to deserialize gateway credentials.", e);
            }
        }

        [SecurityCritical]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            throw new NotSupportedException();
        }

        /// <seealso cref="IGatewayCredentials.SetActivationCode(Uri, ActivationCode)"/>
        public void SetActivationCode(Uri uri, ActivationCode code) {
            throw new NotSupportedException();
        }

        /// <seealso cref="IGatewayCredentials.SetCookies(Uri, IEnumerable{CookieHeaderValue})"/>
        public void SetCookies(Uri requestUri, IEnumerable<CookieHeaderValue> cookieHeaders) {
            throw new NotSupportedException();
        }

        /// <seealso cref="IGatewayCredentials.GetCookies(Uri)"/>
        public IReadOnlyCollection<CookieHeaderValue> GetCookies(Uri requestUri) {
            throw new NotSupportedException();
        }

        /// <seealso cref="IGatewayCredentials.CanAuthenticate(Uri)"/>
        public bool CanAuthenticate(Uri requestUri) {
            throw new NotSupportedException();
        }

        /// <seealso cref="IGatewayCredentials.GetActivationCode(Uri)"/>
        public ActivationCode GetActivationCode(Uri requestUri) {
            // Ignores the URI and returns the same code for any request.
            return activationCode;
        }

        /// <summary>
        /// Returns null for every URI and scheme, so no network credential is ever supplied this
        /// way.
        /// </summary>
        NetworkCredential ICredentials.GetCredential(Uri uri, string authType) {
            return null;
        }
    }
}
