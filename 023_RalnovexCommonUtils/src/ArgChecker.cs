using Ralnovex.Common.Utils.Contract;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Thin wrappers over the contract helpers, so callers in this namespace need not reference the
    /// contract class directly. Behaviour, including which exception is thrown, is whatever the
    /// contract methods do.
    /// </summary>
    public static class ArgChecker
    {
        /// <summary>
        /// Throws an ArgumentNullException if the value is null
        /// </summary>
        /// <param name="value">Argument to check</param>
        /// <param name="name">Argument name</param>
        public static void ThrowOnNull(object value, string name)
        {
            Contract.Contract.ThrowOnNull(value, name);
        }

        /// <summary>
        /// If value is specified, check that it is within the range of (0, maximum), exclusively. Otherwise, throws ArgumentOutOfRangeException
        /// </summary>
        /// <param name="value">An integer value to check. Can be null, which means no check.</param>
        /// <param name="maximum">Must be positive</param>
        /// <param name="paramName">Name of the parameter to check</param>
        /// <param name="message">Message when range constraint is violated</param>
        public static void ThrowOnOutOfRange(int? value, int maximum, string paramName, string message)
        {
            // A null value skips the check entirely; only a supplied value is tested against the
            // range.
            Contract.Contract.ThrowOnOutOfRange(value, maximum, paramName, message);
        }
    }
}
