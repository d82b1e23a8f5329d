/*
 * Stores the activation code and HMAC key that the authentication handler signs with, guarded by a
 * lock on syncRoot. Changing the activation code clears the key, and setting either the key or the
 * activation code raises CredentialsChanged. The key is handed out as a copy, and both fields
 * round-trip through binary serialization under the names activationCode and hmacKey.
 */
using Ralnovex.Agent.Security;
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security;

namespace Ralnovex.Agent.Framework.Gateway {
    /// <summary>
    /// Represents gateway authentication credentials.
    /// </summary>
    [Serializable]
    public sealed class GatewayHmacCredentials : IGatewayHmacCredentials, ISerializable {
        private ActivationCode activationCode;
        private byte[] hmacKey;
        private readonly object syncRoot;

        public object SyncRoot => syncRoot;

        /// <seealso cref="IGatewayHmacCredentials.CredentialsChanged"/>
        public event EventHandler CredentialsChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayHmacCredentials"/> class.
        /// </summary>
        public GatewayHmacCredentials() {
            syncRoot = new object();
        }

        public GatewayHmacCredentials(ActivationCode activationCode) :
            this() {
            this.activationCode = activationCode;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the lock object exists before the
        /// fields are restored.
        /// </summary>
        private GatewayHmacCredentials(SerializationInfo info, StreamingContext context) :
            this() {
            try {
                activationCode = info.GetValue<ActivationCode>("activationCode");
                hmacKey = info.GetValue<byte[]>("hmacKey");
            } catch (Exception e) {
                throw new SerializationException("Failed to deserialise gateway credentials.", e);
            }
        }

        [SecurityCritical]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException(nameof(info));
            }

            // Locked so the pair written matches a single state, even while SetActivationCode or
            // SetCredentials runs.
            lock (syncRoot) {
                info.AddValue("activationCode", activationCode, typeof(ActivationCode));
                info.AddValue("hmacKey", hmacKey, typeof(byte[]));
            }
        }

        /// <seealso cref="IGatewayHmacCredentials.SetActivationCode(ActivationCode)"/>
        public void SetActivationCode(ActivationCode code) {
            lock (syncRoot) {
                // Passing an equal code keeps the key, while a different code or null clears it.
                // The event fires in both cases.
                if (!Equals(code, activationCode)) {
                    activationCode = code;
                    hmacKey = null;
                }
            }

            // Raised outside the lock, whereas SetCredentials raises it while holding syncRoot, so
            // its handlers run under the lock.
            OnCredentialsChanged();
        }

        /// <seealso cref="IGatewayHmacCredentials.SetCredentials(byte[])"/>
        public void SetCredentials(byte[] key) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }

            lock (syncRoot) {
                hmacKey = key;
                OnCredentialsChanged();
            }
        }

        /// <seealso cref="IGatewayHmacCredentials.HMACKey"/>
        public byte[] HMACKey {
            get {
                lock (syncRoot) {
                    // The copy stops callers from mutating the stored key; a null key stays null.
                    return hmacKey == null ? null : hmacKey.ToArray();
                }
            }
        }

        /// <seealso cref="IGatewayHmacCredentials.ActivationCode"/>
        public ActivationCode ActivationCode => activationCode;

        NetworkCredential ICredentials.GetCredential(Uri uri, string authType) {
            return null;
        }

        private void OnCredentialsChanged() {
            CredentialsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
