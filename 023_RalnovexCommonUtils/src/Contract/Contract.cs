using System;

namespace Ralnovex.Common.Utils.Contract
{
    public static class Contract
    {
        public static void ThrowOnNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// A null value is not checked; a given value must lie strictly between 0 and maximum.
        /// </summary>
        public static void ThrowOnOutOfRange(int? value, int maximum, string paramName, string message)
        {
            if (value.HasValue && (value.Value <= 0 || value.Value >= maximum))
            {
                throw new ArgumentOutOfRangeException(paramName, value.Value, message);
            }
        }
    }
}
