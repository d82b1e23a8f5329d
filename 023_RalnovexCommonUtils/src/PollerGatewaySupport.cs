using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Ralnovex.Common.Utils.Extensions;

namespace Ralnovex.Common.Utils
{
    public static class PollerGatewaySupport
    {
        public const string PollerNewLine = "\r\n";
        public const string ResponseMessagePrefix = "OK\r\n";
        public const string SamplesResponseMessagePostfix = "OK\r\nPLF 0";
        public const byte ExpectedThumbprintByteLength = 16;
        public const byte ExpectedThumbprintResultBitSize = 128;
        public static readonly char[] InvalidValueChars = PollerNewLine.ToCharArray();
        /// <summary>
        /// Keys are also checked against '=', since it separates key from value; both are checked
        /// against CR and LF, which end each line.
        /// </summary>
        public static readonly char[] InvalidKeyChars = (PollerNewLine + "=").ToCharArray();
        public static readonly byte[] EmptyThumbprint = new byte[ExpectedThumbprintByteLength];

        /// <summary>
        /// Compares content byte by byte; two null arrays count as the same.
        /// </summary>
        public static bool AreThumbprintsSame(this byte[] sourceHash, byte[] compareHash)
        {
            var compareResult = SequenceComparer.Equals(sourceHash, compareHash);
            return compareResult;
        }

        /// <summary>
        ///     Generates a MD5 hash to act as a thumbprint for the collection of poller params to allow fast comparison
        ///     without memory/string copying overhead.
        /// </summary>
        public static byte[] GenerateThumbprint(IEnumerable<KeyValuePair<string, string>> watchPollerParams)
        {
            var concatenatedString = GetPollerParameterString(watchPollerParams);
            var result = GenerateThumbprint(concatenatedString);
            return result;
        }


        /// <summary>
        ///     Generates a MD5 hash to act as a thumbprint for a single input string to allow fast comparison
        ///     without memory/string copying overhead.  Intended for watch poller param specific use only.
        /// </summary>
        public static byte[] GenerateThumbprint(string input)
        {
            // A new hasher per call, disposed here, so concurrent callers never share an instance.
            using (var md5HashGeneratorProvider = CreatePollerParamsHasher())
            {
                var result = md5HashGeneratorProvider.ComputeHash(Encoding.ASCII.GetBytes(input));
                return result;
            }
        }

        /// <summary>
        /// One "key=value\r\n" line per pair in enumeration order, so reordered pairs give a
        /// different string and thumbprint.
        /// </summary>
        public static string GetPollerParameterString(IEnumerable<KeyValuePair<string, string>> watchPollerParams)
        {
            var delimitedPollerParamsString = new StringBuilder(101);
            foreach (var param in watchPollerParams)
            {
                delimitedPollerParamsString
                    .AppendExcept(param.Key, InvalidKeyChars).Append('=')
                    .AppendExcept(param.Value, InvalidValueChars).Append(PollerNewLine);
            }

            return delimitedPollerParamsString.ToString();
        }

        /// <summary>
        ///     Creates an MD5 hasher that is confirmed to produce a 128 bit result for use with poller params thumbprints.
        /// </summary>
        private static HashAlgorithm CreatePollerParamsHasher()
        {
            var provider = MD5.Create();
            try
            {
                // The check ties the hash output to ExpectedThumbprintByteLength, 16 bytes.
                if (provider.HashSize != ExpectedThumbprintResultBitSize)
                {
                    throw new CryptographicUnexpectedOperationException(
                        $"Unexpected byte array size: {provider.HashSize} output for {provider.GetType().Name}!");
                }

                provider.Initialize();
            }
            catch
            {
                provider?.Dispose();
                throw;
            }

            return provider;
        }
    }
}
