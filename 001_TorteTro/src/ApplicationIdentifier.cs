using System;

namespace TorteTro
{
    /// <summary>
    /// Identifies an application by its classification engine and a unique selector ID.
    /// </summary>
    public struct ApplicationIdentifier
    {
        /// <summary>
        /// Null only in a default-constructed instance. Every member below checks for that and
        /// returns a zero or empty result instead of throwing.
        /// </summary>
        private readonly byte[] rawValue;

        /// <summary>
        /// Creates a new instance of the <see cref="ApplicationIdentifier" /> class.
        /// </summary>
        /// <param name="rawValue">The raw value of the identifier.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="rawValue" /> is <see langword="null" />.</exception>
        public ApplicationIdentifier(byte[] rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue");   
            }

            // One engine byte plus one to seven selector bytes, so the selector always fits in a
            // non-negative long.
            if (rawValue.Length < 2 || rawValue.Length > 8)
            {
                throw new ArgumentException("An application identifier must be between 2 and 8 bytes long.");
            }

            // The first byte names the engine, and the remaining bytes are the big-endian
            // selector.
            var engineId = (ClassificationEngineId) rawValue[0];
            if (!Enum.IsDefined(typeof (ClassificationEngineId), engineId))
            {
                throw new ArgumentException("The classification engine ID is not a defined value: " + engineId);
            }

            this.rawValue = rawValue;
        }

        /// <summary>
        /// Gets the classification engine ID of this instance.
        /// </summary>
        public ClassificationEngineId ClassificationEngineId
        {
            get
            {
                // A default instance reports Invalid rather than reading a missing array.
                if (rawValue == null) return ClassificationEngineId.Invalid;
                
                return (ClassificationEngineId) rawValue[0];
            }
        }

        /// <summary>
        /// Gets the selector ID of this instance as a 64-bit unsigned integer.
        /// </summary>
        public long SelectorId
        {
            get
            {
                if (rawValue == null) return 0;

                // Works on a copy so that clearing the engine byte leaves the stored bytes intact.
                // With that byte zeroed the signed decode cannot go negative: {3, 0x01, 0x02}
                // reads as 0x000102 = 258.
                var unsigned = new byte[rawValue.Length];
                Array.Copy(rawValue, 0, unsigned, 0, unsigned.Length);
                unsigned[0] = 0;

                return BigEndianConverter.ToInt64(unsigned);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj is ApplicationIdentifier && Equals((ApplicationIdentifier) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            if (rawValue == null) return 0;

            var hashCode = 0;
            for (var i = 0; i < rawValue.Length; i++)
            {
                var val = rawValue[i];
                // Computes hash * 33 XOR byte over every byte, the same bytes Equals compares.
                // Overflow wraps in an unchecked context.
                hashCode = ((hashCode << 5) + hashCode) ^ val;
            }

            return hashCode;
        }

        /// <summary>
        /// Returns this <see cref="ApplicationIdentifier" /> as a byte array.
        /// </summary>
        public byte[] ToArray()
        {
            // A default instance yields an empty array. Otherwise a copy is returned, so callers
            // cannot alter the stored bytes.
            if (rawValue == null) return new byte[0];

            var clone = new byte[rawValue.Length];
            Array.Copy(rawValue, clone, rawValue.Length);

            return clone;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // For engine 3 and selector 258 this gives "3..258".
            return string.Format("{0}..{1}", (int) ClassificationEngineId, SelectorId);
        }

        /// <summary>
        /// Returns a <see cref="long" /> that represents this instance.
        /// </summary>
        public long ToLong()
        {
            if (rawValue == null) return 0;

            var engineId = (byte) ClassificationEngineId;
            // Leading zeros of the selector are dropped, so the engine byte sits directly above
            // its significant bytes. Engine 3 with selector 258 gives {3, 1, 2} = 197890, and
            // selector 0 gives {3, 0} = 768.
            var bytes = RemoveLeadingZeros(BigEndianConverter.GetBytes(SelectorId));
            var result = new byte[bytes.Length + 1];

            result[0] = engineId;
            Array.Copy(bytes, 0, result, 1, bytes.Length);

            return BigEndianConverter.ToInt64(result);
        }

        /// <summary>
        /// Returns an <see cref="long" /> that represents a combination of the classification engine ID and selector ID.
        /// </summary>
        /// <param name="classificationEngineId">The classification engine ID</param>
        /// <param name="selectorId">The selector ID.</param>
        public static long ToLong(byte classificationEngineId, long selectorId)
        {
            // Keep selectorId within 0 to 2^56 - 1 so the result fits in eight bytes. A longer
            // result is cast from BigInteger to long, which throws OverflowException when out of
            // range.
            var bytes = RemoveLeadingZeros(BigEndianConverter.GetBytes(selectorId));
            var result = new byte[bytes.Length + 1];
            result[0] = classificationEngineId;
            Array.Copy(bytes, 0, result, 1, bytes.Length);

            return BigEndianConverter.ToInt64(result);
        }

        private bool Equals(ApplicationIdentifier other)
        {
            // Two default instances compare equal, and a default instance never equals a
            // constructed one.
            if (rawValue == null && other.rawValue == null) return true;
            if (rawValue == null || other.rawValue == null) return false;

            if (rawValue.Length != other.rawValue.Length) return false;

            for (var i = 0; i < rawValue.Length; i++)
            {
                if (rawValue[i] != other.rawValue[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Strips leading zero bytes, so {0, 0, 1, 2} becomes {1, 2}.
        /// </summary>
        private static byte[] RemoveLeadingZeros(byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != 0)
                {
                    var length = bytes.Length - i;
                    var copy = new byte[length];
                    Array.Copy(bytes, i, copy, 0, length);

                    return copy;
                }
            }

            // An all-zero input keeps a single zero byte, so the result is never empty and a zero
            // selector still takes one byte position.
            return new byte[1];
        }
    }
}
