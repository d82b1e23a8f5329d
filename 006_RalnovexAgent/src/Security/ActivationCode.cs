using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ralnovex.Agent.Serialisation;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Security
{
    /// <summary>
    ///     Represents an activation code.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The alphanumeric characters used by the code are a subset of those used in the Base32 encoding. Specifically,
    ///         [RFC 4648, Sec. 6] is the source of what is termed the 'Base32 alphabet'.
    ///     </para>
    ///     <para>
    ///         That subset has made removed confusing characters, such as '0' and 'O', 'l' and '1'.
    ///     </para>
    /// </remarks>
    /// <seealso href="https://en.wikipedia.org/wiki/Base32#RFC_4648_Base32_alphabet">
    ///     RFC 4648 Base32 alphabet
    /// </seealso>
    [Serializable]
    [DebuggerDisplay("UserName: {AgentName} Password: {Password}")]
    [TypeConverter(typeof(ActivationCodeTypeConverter))]
    [JsonConverter(typeof(ActivationCodeJsonConverter))]
    public sealed class ActivationCode : IEquatable<ActivationCode>
    {
        /// <summary>
        /// Generator alphabets leave out the lowercase letters that UnambiguousCharacters allows,
        /// so generated codes are always uppercase.
        /// </summary>
        private const string AlphabetGeneratorCharacters = "ABCDEFGHKMNPQRSTWXYZ";
        private const string AlphanumericGeneratorCharacters = AlphabetGeneratorCharacters + "23456789";

        /// <summary>
        ///     The set of unambiguous characters used by the Base32 alphabet.
        /// </summary>
        internal const string UnambiguousCharacters = "abcdefghkmnpqrstwxyzABCDEFGHKMNPQRSTWXYZ23456789";

        private const string GroupSeparator = @"-";
        /// <summary>
        /// Each password group is four unambiguous characters followed by a hyphen; lowercase
        /// passes here and is upper-cased later.
        /// </summary>
        private const string PasswordGroupPattern = @"[" + UnambiguousCharacters + @"]{4}-";
        private const string CrcGroupPattern = @"[a-fA-F0-9]{4}";

        /// <summary>
        /// The full shape is four such groups and then four hex digits, e.g.
        /// ABCD-EF23-4567-89AB-1F2E, 24 characters; \z rejects a trailing newline.
        /// </summary>
        private const string ActivationCodePattern = @"^(" + PasswordGroupPattern + @"){4}(" + CrcGroupPattern + @")\z";

        private const int UserNameLength = 6;
        private const int PasswordLength = 10;

        /// <summary>
        ///     Public string to represent the separator character.
        /// </summary>
        public const string UserNamePasswordSeparator = @":";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Regex regex = new Regex(ActivationCodePattern, RegexOptions.Compiled);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] alphanumericGeneratorCharacters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] alphabetGeneratorCharacters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] unambiguousCharacters;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string crc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string password;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AgentName userName;

        /// <summary>
        /// The arrays are sorted because Create and IsUserNameValid search them with
        /// Array.BinarySearch, which needs sorted input.
        /// </summary>
        static ActivationCode()
        {
            alphanumericGeneratorCharacters = AlphanumericGeneratorCharacters.ToCharArray();
            Array.Sort(alphanumericGeneratorCharacters);

            unambiguousCharacters = UnambiguousCharacters.ToCharArray();
            Array.Sort(unambiguousCharacters);

            alphabetGeneratorCharacters = AlphabetGeneratorCharacters.ToCharArray();
            Array.Sort(alphabetGeneratorCharacters);
        }

        /// <summary>
        ///     Parses an activation code from the specified string.
        /// </summary>
        /// <param name="activationCode">
        ///     The activation code to parse.
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" />.
        /// </returns>
        /// <exception cref="CryptographicException">
        ///     The activation code is invalid.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        ///     The specified <paramref name="activationCode" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="FormatException">
        ///     The format of <paramref name="activationCode" /> is invalid.
        /// </exception>
        public static ActivationCode Parse(string activationCode)
        {
            if (activationCode == null)
            {
                throw new ArgumentNullException(nameof(activationCode));
            }

            // Upper-casing first makes the stored code and its CRC input match what Create
            // produces, whatever case the user typed.
            activationCode = activationCode.ToUpperInvariant();
            Validate(activationCode);

            return new ActivationCode(activationCode);
        }

        /// <summary>
        ///     Tries to parse an activation code from the specified string.
        /// </summary>
        /// <param name="activationCode">
        ///     The activation code to parse.
        /// </param>
        /// <param name="result">
        ///     The new activation code.
        /// </param>
        /// <returns>
        ///     <see langword="true" /> if successful; otherwise, <see langword="false" />.
        /// </returns>
        public static bool TryParse(string activationCode, out ActivationCode result)
        {
            if (string.IsNullOrEmpty(activationCode))
            {
                result = null;
                return false;
            }

            // The regex runs on the text as given; it accepts either case, so matching before
            // upper-casing gives the same result.
            if (!regex.IsMatch(activationCode))
            {
                result = null;
                return false;
            }

            activationCode = activationCode.ToUpperInvariant();
            if (!TryValidateCrc(activationCode))
            {
                result = null;
                return false;
            }

            result = new ActivationCode(activationCode);
            return true;
        }

        /// <summary>
        ///     Creates a copy of an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="source">
        ///     The source to copy.
        /// </param>
        public ActivationCode(ActivationCode source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            password = source.password;
            userName = source.userName;
            crc = source.crc;
        }

        /// <summary>
        /// The whole formatted string is kept as the password, so Password, ToString and equality
        /// all use the hyphenated form.
        /// </summary>
        private ActivationCode(string activationCode)
        {
            password = activationCode;
            crc = ExtractCrc(activationCode);
            // The first six characters, with their hyphen taken out, become the agent name.
            userName = new AgentName(ExtractUserName(activationCode));
        }

        /// <summary>
        ///     Change the password component of an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="source">
        ///     The <see cref="ActivationCode" /> instance.
        /// </param>
        /// <param name="passwordGenerator">
        ///     The <see cref="IPasswordGenerator" />
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" /> instance.
        /// </returns>
        public static ActivationCode ChangePassword(ActivationCode source,
            IPasswordGenerator passwordGenerator)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (passwordGenerator == null)
            {
                throw new ArgumentNullException(nameof(passwordGenerator));
            }

            // Only the password is regenerated; the agent name is kept, so the CRC and the code
            // change but the login stays the same.
            var password = passwordGenerator.CreateRandomString(PasswordLength, alphanumericGeneratorCharacters);
            return Create(source.AgentName.Name, password);
        }

        /// <summary>
        ///     Create an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="userName">
        ///     The user name to use. Must be valid, see <see cref="IsUserNameValid" />.
        /// </param>
        /// <param name="passwordGenerator">
        ///     The <see cref="IPasswordGenerator" />.
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     The user name or password generator is <see langword="null" />.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     The user name is not of the correct length or contains invalid characters.
        /// </exception>
        public static ActivationCode Create(string userName, IPasswordGenerator passwordGenerator)
        {
            if (passwordGenerator == null)
            {
                throw new ArgumentNullException(nameof(passwordGenerator));
            }

            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            if (userName.Length != UserNameLength)
            {
                throw new ArgumentException("User name must be " + UserNameLength + " characters in length.", nameof(userName));
            }

            // The first character must be an uppercase generator letter, not a digit or lowercase.
            if (Array.BinarySearch(alphabetGeneratorCharacters, userName[0]) < 0)
            {
                throw new ArgumentException("User name contains invalid characters.", nameof(userName));
            }

            // The other five may be any unambiguous character, lowercase included; they are
            // upper-cased below before use.
            if (userName.Skip(1).Any(ch => Array.BinarySearch(unambiguousCharacters, ch) < 0))
            {
                throw new ArgumentException("User name contains invalid characters.", nameof(userName));
            }

            var password = passwordGenerator.CreateRandomString(PasswordLength, alphanumericGeneratorCharacters);
            userName = userName.ToUpperInvariant();

            return Create(userName, password);
        }

        /// <summary>
        ///     Create an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="agentName">
        ///     The <see cref="AgentName" /> to use.
        /// </param>
        /// <param name="passwordGenerator">
        ///     The <see cref="IPasswordGenerator" />.
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     The password generator is <see langword="null" />.
        /// </exception>
        public static ActivationCode Create(AgentName agentName, IPasswordGenerator passwordGenerator)
        {
            if (passwordGenerator == null)
            {
                throw new ArgumentNullException(nameof(passwordGenerator));
            }

            var password = passwordGenerator.CreateRandomString(PasswordLength, alphanumericGeneratorCharacters);
            // agentName is not checked for null, and its Name is passed to the private Create
            // without the length and character checks above.
            return Create(agentName.Name, password);
        }

        /// <summary>
        ///     Create an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="passwordGenerator">
        ///     The <see cref="IPasswordGenerator" />.
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" />.
        /// </returns>
        public static ActivationCode Create(IPasswordGenerator passwordGenerator)
        {
            if (passwordGenerator == null)
            {
                throw new ArgumentNullException(nameof(passwordGenerator));
            }

            // The first character is always a letter and the remaining five are letters or digits,
            // mirroring the checks in the public Create.
            var userName =
                    passwordGenerator.CreateRandomString(1, alphabetGeneratorCharacters) +
                    passwordGenerator.CreateRandomString(UserNameLength - 1, alphanumericGeneratorCharacters);

            var password = passwordGenerator.CreateRandomString(PasswordLength, alphanumericGeneratorCharacters);

            return Create(userName, password);
        }

        /// <summary>
        ///     Create an <see cref="ActivationCode" />.
        /// </summary>
        /// <param name="userName">
        ///     The user name.
        /// </param>
        /// <param name="password">
        ///     The password.
        /// </param>
        /// <returns>
        ///     The new <see cref="ActivationCode" />.
        /// </returns>
        private static ActivationCode Create(string userName, string password)
        {
            // Capacity 32 covers the 24 characters of the finished code.
            var buffer = new StringBuilder(32);

            // The 6-character user name and 10-character password make 16 characters, split
            // 4-4-4-4; e.g. "ABCDEF" and "GH23456789" give ABCD-EFGH-2345-6789.
            buffer.Append(userName, 0, UserNameLength - 2).Append('-');
            buffer.Append(userName, UserNameLength - 2, 2);

            buffer.Append(password, 0, 2).Append('-');
            buffer.Append(password, 2, 4).Append('-');
            buffer.Append(password, 6, 4);

            // The CRC covers user name plus password without hyphens, the same 16 characters
            // ExtractRawActivationCode recovers when validating.
            var crc = Crc16.ComputeHash(Encoding.ASCII.GetBytes(userName + password)).ToString("X4");
            buffer.Append('-').Append(crc);

            return new ActivationCode(buffer.ToString());
        }

        /// <summary>
        ///     Validate the specified activation code string.
        /// </summary>
        /// <param name="activationCode">
        ///     The activation code to validate.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     The activation code is <see langword="null" />.
        /// </exception>
        /// <exception cref="FormatException">
        ///     The format of activation code is invalid.
        /// </exception>
        /// <exception cref="CryptographicException">
        ///     The activation code does not have the correct CRC component.
        /// </exception>
        public static void Validate(string activationCode)
        {
            if (activationCode == null)
            {
                throw new ArgumentNullException(nameof(activationCode), @"The activation code cannot be null.");
            }

            // Format is checked before the CRC, so malformed input gives FormatException and a
            // checksum mismatch gives CryptographicException.
            if (!regex.IsMatch(activationCode))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The activation code " +
                                                                                       "'{0}' is not in the format " +
                                                                                       "'xxxx-xxxx-xxxx-xxxx-xxxx'",
                        activationCode));
            }

            ValidateCrc(activationCode.ToUpperInvariant());
        }

        /// <summary>
        ///     Is the specified activation code valid?
        /// </summary>
        /// <param name="activationCode">
        ///     The activation code to check.
        /// </param>
        /// <returns>
        ///     <see langword="true" /> if so; otherwise, <see langword="false" />.
        /// </returns>
        public static bool IsValid(string activationCode)
        {
            // Null input, format errors and CRC mismatches all make this return false.
            try
            {
                Validate(activationCode);
                return true;
            }
            catch (Exception)
            {
                // All validation issues will result in false.
            }

            return false;
        }

        /// <summary>
        ///     Gets the user name.
        /// </summary>
        [Obsolete("Use AgentName property instead.")]
        // ReSharper disable once MemberCanBePrivate.Global
        public string UserName => userName.Name;

        /// <summary>
        ///     Gets the agent name.
        /// </summary>
        public AgentName AgentName => userName;

        /// <summary>
        ///     Gets the generated password
        /// </summary>
        public string Password => password;

        /// <summary>
        ///     Gets the CRC of this activation code.
        /// </summary>
        public string Crc => crc;

        /// <inheritdoc />
        public bool Equals(ActivationCode other)
        {
            // Equality compares the full code without regard to case, so codes that differ only in
            // case are equal and hash alike.
            return other != null && StringComparer.OrdinalIgnoreCase.Equals(password, other.password);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj != null && Equals(obj as ActivationCode);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return password == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(password);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // ToString returns the whole code, and StringJsonConverter-based serialisation writes
            // this text.
            return Password;
        }

        /// <summary>
        ///     Converts this activation code to a <see cref="NetworkCredential" />.
        /// </summary>
        /// <returns>
        ///     The new <see cref="NetworkCredential" />.
        /// </returns>
        public NetworkCredential ToNetworkCredential()
        {
            return new NetworkCredential(userName.Name, password);
        }

        /// <summary>
        ///     Is the specified user name valid?
        /// </summary>
        /// <param name="userName">
        ///     The user name.
        /// </param>
        /// <returns>
        ///     <see langword="true" /> if so; otherwise, <see langword="false" />.
        /// </returns>
        public static bool IsUserNameValid(string userName)
        {
            // Like Create, this requires an uppercase generator letter as the first character.
            if (userName == null || userName.Length != UserNameLength)
            {
                return false;
            }

            return Array.BinarySearch(alphabetGeneratorCharacters, userName[0]) >= 0 &&
                   userName.Skip(1).All(ch => Array.BinarySearch(unambiguousCharacters, ch) >= 0);
        }

        private static string ExtractCrc(string activationCode)
        {
            // Characters 20 to 23 are the last group, right after the fourth hyphen.
            return activationCode.Substring(20, 4);
        }

        private static string ExtractRawActivationCode(string activationCode)
        {
            // Removing the four hyphens leaves 20 characters; the first 16 are user name plus
            // password, without the CRC.
            return activationCode.Replace(GroupSeparator, string.Empty).Substring(0, 16);
        }

        private static string ExtractUserName(string activationCode)
        {
            // The first 7 characters are four user-name characters, a hyphen and two more, which
            // gives the six-character name.
            return activationCode.Substring(0, 7).Replace(GroupSeparator, string.Empty);
        }

        private static void ValidateCrc(string activationCode)
        {
            if (!TryValidateCrc(activationCode, out var activationCodeCrc, out var verificationCrc))
            {
                throw new CryptographicException(
                        string.Format("The activation code CRC, '{0}' did not match the actual CRC: '{1}'",
                                activationCodeCrc,
                                verificationCrc));
            }
        }

        private static bool TryValidateCrc(string activationCode)
        {
            return TryValidateCrc(activationCode, out _, out _);
        }

        private static bool TryValidateCrc(string activationCode, out string activationCodeCrc, out string verificationCrc)
        {
            var rawActivationCode = ExtractRawActivationCode(activationCode);
            verificationCrc = Crc16.ComputeHash(Encoding.ASCII.GetBytes(rawActivationCode)).ToString("X4");
            activationCodeCrc = ExtractCrc(activationCode);

            // The case-insensitive compare lets lowercase hex in the input match the uppercase
            // "X4" output.
            return StringComparer.OrdinalIgnoreCase.Equals(activationCodeCrc, verificationCrc);
        }
    }
}
