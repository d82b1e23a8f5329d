using System;

namespace Ralnovex.Common.Utils.Policy
{
    /// <summary>
    /// Expresses a filter on exceptions.
    /// </summary>
    internal abstract class ExceptionPredicate
    {
        /// <summary>
        /// Returns true when the exception should be retried.
        /// </summary>
        public abstract bool Matches(Exception exception);
    }
}
