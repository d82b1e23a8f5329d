// Part of the gateway stand-in (see GatewayServer.cs): the random source with which the gateway
// issues activation codes through ActivationCode.Create, and its password hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Ralnovex.Agent.Security;

namespace Ralnovex.Gateway.StandIn
{
    internal sealed class PasswordGenerator : IPasswordGenerator
    {
        private const string Characters = "ABCDEFGHKMNPQRSTWXYZ23456789";
        private const int Iterations = 10000;

        public byte[] ComputeHash(string password, out string salt)
        {
            var saltBytes = CreateRandomBytes(16);
            salt = Convert.ToBase64String(saltBytes);
            using (var derive = new Rfc2898DeriveBytes(password, saltBytes, Iterations))
            {
                return derive.GetBytes(20);
            }
        }

        public bool VerifyPassword(string password, IReadOnlyList<byte> hash, string salt)
        {
            using (var derive = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), Iterations))
            {
                return derive.GetBytes(hash.Count).SequenceEqual(hash);
            }
        }

        public string CreateRandomString(int length)
        {
            return CreateRandomString(length, Characters.ToCharArray());
        }

        public string CreateRandomString(int length, IReadOnlyList<char> allowedChars)
        {
            var bytes = CreateRandomBytes(length);
            return new string(bytes.Select(b => allowedChars[b % allowedChars.Count]).ToArray());
        }

        public byte[] CreateRandomBytes(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }
    }
}
