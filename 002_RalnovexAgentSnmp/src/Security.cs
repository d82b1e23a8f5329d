using System;
using System.Net;

namespace Ralnovex.Agent.Snmp
{
    public enum AccessMode
    {
        None = 0,
        ReadOnly,
        ReadWrite,
    }

    public enum AuthenticationProtocol
    {
        None,
        MD5,
        SHA,
    }

    public enum PrivacyProtocol
    {
        None,
        DES,
        AES,
    }

    [Serializable]
    public sealed class SecurityOptions
    {
        public static readonly SecurityOptions None = new SecurityOptions(AuthenticationProtocol.None, PrivacyProtocol.None);

        public SecurityOptions(AuthenticationProtocol authenticationProtocol, PrivacyProtocol privacyProtocol)
        {
            AuthenticationProtocol = authenticationProtocol;
            PrivacyProtocol = privacyProtocol;
        }

        public AuthenticationProtocol AuthenticationProtocol { get; }

        public PrivacyProtocol PrivacyProtocol { get; }
    }

    /// <summary>
    /// The credential of a binding: for versions 1 and 2 the user name is the community; for
    /// version 3 the user, its authentication password and its privacy key.
    /// </summary>
    [Serializable]
    public sealed class Security
    {
        public Security(NetworkCredential credential) : this(credential, null, SecurityOptions.None)
        {
        }

        public Security(NetworkCredential credential, string encryptionKey, SecurityOptions securityOptions)
        {
            Credential = credential ?? throw new ArgumentNullException(nameof(credential));
            EncryptionKey = encryptionKey;
            SecurityOptions = securityOptions ?? throw new ArgumentNullException(nameof(securityOptions));
        }

        public NetworkCredential Credential { get; }

        public string EncryptionKey { get; }

        public SecurityOptions SecurityOptions { get; }
    }

    /// <summary>
    /// Each request is sent once and then again up to Retries times, waiting Timeout for each
    /// answer.
    /// </summary>
    public sealed class RetryPolicy
    {
        public RetryPolicy(int retries, TimeSpan timeout)
        {
            if (retries < 0)
                throw new ArgumentOutOfRangeException(nameof(retries), retries, "'retries' must not be negative.");
            if (timeout <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), timeout, "'timeout' must be positive.");

            Retries = retries;
            Timeout = timeout;
        }

        public int Retries { get; }

        public TimeSpan Timeout { get; }
    }
}
