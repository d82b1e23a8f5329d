// The user-based security model (RFC 3414, RFC 3826) of the SNMP library stand-in (see Ber.cs):
// key localisation, HMAC-MD5-96 and HMAC-SHA-96 authentication, DES-CBC and AES-128-CFB privacy.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// The security level bit this provider sets.
        /// </summary>
        Levels Level { get; }

        /// <summary>
        /// The key for an engine, localised from the user's password (RFC 3414 A.2).
        /// </summary>
        byte[] PasswordToKey(byte[] password, byte[] engineId);

        /// <summary>
        /// The 12-byte message digest of a whole message, computed with its digest field zeroed.
        /// </summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
    }

    public interface IPrivacyProvider
    {
        IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// The security level bits this provider sets, with its authentication's.
        /// </summary>
        Levels Level { get; }

        /// <summary>
        /// Encrypts a scoped PDU and gives the privacy parameters (the salt) that go with it.
        /// </summary>
        byte[] Encrypt(byte[] scope, SecurityParameters parameters, out byte[] privacyParameters);

        byte[] Decrypt(byte[] encrypted, SecurityParameters parameters);
    }

    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public static readonly IAuthenticationProvider Instance = new DefaultAuthenticationProvider();

        private DefaultAuthenticationProvider()
        {
        }

        public Levels Level => Levels.None;

        public byte[] PasswordToKey(byte[] password, byte[] engineId) => new byte[0];

        public byte[] ComputeHash(byte[] message, byte[] engineId) => new byte[0];
    }

    /// <summary>
    /// HMAC-MD5-96 or HMAC-SHA-96 with the user's password.
    /// </summary>
    public abstract class HashAuthenticationProvider : IAuthenticationProvider
    {
        private static readonly ConcurrentDictionary<(Type, string), byte[]> passwordKeys = new ConcurrentDictionary<(Type, string), byte[]>();
        private readonly byte[] password;

        private protected HashAuthenticationProvider(OctetString password)
        {
            this.password = password.GetRaw();
        }

        public Levels Level => Levels.Authentication;

        private protected abstract HashAlgorithm CreateHash();

        private protected abstract HMAC CreateHmac(byte[] key);

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            if (password.Length == 0)
            {
                throw new ArgumentException("An authentication password cannot be empty.", nameof(password));
            }

            // The password's key (a hash of a megabyte of it) is the same for every engine and
            // message, so it is made once per algorithm and password.
            var key = passwordKeys.GetOrAdd((GetType(), Convert.ToBase64String(password)), _ =>
            {
                using (var hash = CreateHash())
                {
                    var stretched = new byte[1048576];
                    for (var i = 0; i < stretched.Length; i++)
                    {
                        stretched[i] = password[i % password.Length];
                    }

                    return hash.ComputeHash(stretched);
                }
            });

            using (var hash = CreateHash())
            {
                return hash.ComputeHash(key.Concat(engineId).Concat(key).ToArray());
            }
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            using (var hmac = CreateHmac(PasswordToKey(password, engineId)))
            {
                return hmac.ComputeHash(message).Take(12).ToArray();
            }
        }
    }

    public sealed class MD5AuthenticationProvider : HashAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString password) : base(password)
        {
        }

        private protected override HashAlgorithm CreateHash() => MD5.Create();

        private protected override HMAC CreateHmac(byte[] key) => new HMACMD5(key);
    }

    public sealed class SHA1AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString password) : base(password)
        {
        }

        private protected override HashAlgorithm CreateHash() => SHA1.Create();

        private protected override HMAC CreateHmac(byte[] key) => new HMACSHA1(key);
    }

    /// <summary>
    /// No privacy: the scoped PDU travels in plain BER. DefaultPair has no authentication either.
    /// </summary>
    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public static readonly IPrivacyProvider DefaultPair = new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance);

        public DefaultPrivacyProvider(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public Levels Level => AuthenticationProvider.Level;

        public byte[] Encrypt(byte[] scope, SecurityParameters parameters, out byte[] privacyParameters)
        {
            privacyParameters = new byte[0];
            return scope;
        }

        public byte[] Decrypt(byte[] encrypted, SecurityParameters parameters) => encrypted;
    }

    /// <summary>
    /// DES-CBC (RFC 3414 8.1) or AES-128-CFB (RFC 3826), keyed from the privacy password localised
    /// with the authentication's hash; the salt counts up from a random start.
    /// </summary>
    public abstract class CipherPrivacyProvider : IPrivacyProvider
    {
        private static long salt = new Random().Next();
        private readonly byte[] password;

        private protected CipherPrivacyProvider(OctetString password, IAuthenticationProvider authenticationProvider)
        {
            this.password = password.GetRaw();
            AuthenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            if (authenticationProvider.Level != Levels.Authentication)
            {
                throw new ArgumentException("Privacy needs authentication.", nameof(authenticationProvider));
            }
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public Levels Level => Levels.Authentication | Levels.Privacy;

        private protected byte[] Key(SecurityParameters parameters) => AuthenticationProvider.PasswordToKey(password, parameters.EngineId.GetRaw());

        private protected static byte[] NextSalt() => BitConverter.GetBytes(Interlocked.Increment(ref salt)).Reverse().ToArray();

        private protected static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

        public abstract byte[] Encrypt(byte[] scope, SecurityParameters parameters, out byte[] privacyParameters);

        public abstract byte[] Decrypt(byte[] encrypted, SecurityParameters parameters);
    }

    public sealed class DESPrivacyProvider : CipherPrivacyProvider
    {
        public DESPrivacyProvider(OctetString password, IAuthenticationProvider authenticationProvider) : base(password, authenticationProvider)
        {
        }

        public override byte[] Encrypt(byte[] scope, SecurityParameters parameters, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(parameters.EngineBoots.ToInt32()).Concat(NextSalt().Skip(4)).ToArray();
            var padded = scope.Concat(new byte[(8 - scope.Length % 8) % 8]).ToArray();
            using (var des = Create(parameters, privacyParameters))
            using (var encryptor = des.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(padded, 0, padded.Length);
            }
        }

        public override byte[] Decrypt(byte[] encrypted, SecurityParameters parameters)
        {
            if (encrypted.Length % 8 != 0)
            {
                throw new SnmpException("DES-encrypted data is a whole number of blocks.");
            }

            using (var des = Create(parameters, parameters.PrivacyParameters.GetRaw()))
            using (var decryptor = des.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
            }
        }

        private DES Create(SecurityParameters parameters, byte[] salt)
        {
            var key = Key(parameters);
            var des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.None;
            des.Key = key.Take(8).ToArray();
            des.IV = key.Skip(8).Take(8).Select((b, i) => (byte)(b ^ salt[i])).ToArray();
            return des;
        }
    }

    public sealed class AESPrivacyProvider : CipherPrivacyProvider
    {
        public AESPrivacyProvider(OctetString password, IAuthenticationProvider authenticationProvider) : base(password, authenticationProvider)
        {
        }

        public override byte[] Encrypt(byte[] scope, SecurityParameters parameters, out byte[] privacyParameters)
        {
            privacyParameters = NextSalt();
            return Cfb(scope, parameters, privacyParameters, true);
        }

        public override byte[] Decrypt(byte[] encrypted, SecurityParameters parameters) => Cfb(encrypted, parameters, parameters.PrivacyParameters.GetRaw(), false);

        /// <summary>
        /// CFB-128 built on the block cipher: each block is XORed with the encryption of the
        /// previous ciphertext block, the first with the encryption of the IV.
        /// </summary>
        private byte[] Cfb(byte[] input, SecurityParameters parameters, byte[] salt, bool encrypt)
        {
            var feedback = BigEndian(parameters.EngineBoots.ToInt32()).Concat(BigEndian(parameters.EngineTime.ToInt32())).Concat(salt).ToArray();
            var output = new byte[input.Length];
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = Key(parameters).Take(16).ToArray();
                using (var cipher = aes.CreateEncryptor())
                {
                    var stream = new byte[16];
                    for (var offset = 0; offset < input.Length; offset += 16)
                    {
                        cipher.TransformBlock(feedback, 0, 16, stream, 0);
                        var count = Math.Min(16, input.Length - offset);
                        for (var i = 0; i < count; i++)
                        {
                            output[offset + i] = (byte)(input[offset + i] ^ stream[i]);
                        }

                        feedback = (encrypt ? output : input).Skip(offset).Take(16).ToArray();
                    }
                }
            }

            return output;
        }
    }
}
