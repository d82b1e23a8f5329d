namespace TorteTro
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Represents an EUI-48 address as defined by IEEE 802.
    /// </summary>
    public sealed class MacAddress : PhysicalAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MacAddress"/> class.
        /// </summary>
        /// <param name="address">The address bytes.</param>
        /// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="address"/> does not contain six bytes.</exception>
        public MacAddress(byte[] address)
            : base(address)
        {
            // The base constructor has already received the array by the time these checks run, so
            // a null is only reported here after the base call completes.
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // Only the 6-byte EUI-48 form is accepted, which is the same length
            // DataValue.ToMacAddress requires.
            if (address.Length != 6)
            {
                throw new ArgumentException("The 'address' must contain six bytes.", nameof(address));
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() =>
            string.Join(":", this.GetAddressBytes().Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
    }
}
