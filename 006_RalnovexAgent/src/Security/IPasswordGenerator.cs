/*
 * Hashes a password and outputs a salt, then verifies a password against a stored hash and salt.
 * It also creates random strings, optionally from allowed characters, and random bytes.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Security {
    public interface IPasswordGenerator {
        byte[] ComputeHash(string password, out string salt);
        bool VerifyPassword(string password, IReadOnlyList<byte> hash, string salt);
        string CreateRandomString(int length);
        string CreateRandomString(int length, IReadOnlyList<char> allowedChars);
        byte[] CreateRandomBytes(int length);
    }
}
