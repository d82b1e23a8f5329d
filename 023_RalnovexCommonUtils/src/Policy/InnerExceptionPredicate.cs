namespace Ralnovex.Common.Utils.Policy
{
    using System;

    /// <summary>
    /// A predicate for an inner exception .
    /// </summary>
    /// <typeparam name="T">The type of the inner exception.</typeparam>
    internal sealed class InnerExceptionPredicate<T> : ExceptionPredicate<Exception>
        where T : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InnerExceptionPredicate{T}"/> class with the specified inner exception predicate.
        /// </summary>
        /// <param name="predicate">A predicate.</param>
        public InnerExceptionPredicate(Func<T, bool> predicate)
            : base(Wrap(predicate))
        {
        }

        /// <summary>
        /// Wraps a predicate of <typeparamref name="T"/> into a predicate of <see cref="Exception"/> that is in turn called on the
        /// inner exception of the exception parameter.
        /// </summary>
        /// <param name="predicate">A predicate.</param>
        /// <returns>A predicate of <see cref="Exception"/>.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="predicate"/> is <see langword="null" />.
        /// </exception>
        private static Func<Exception, bool> Wrap(Func<T, bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            // The is test also yields false for a null InnerException, so the cast and predicate
            // run only when the inner exception is a T. Only one level is inspected; deeper nested
            // exceptions are not searched.
            return ex => (ex.InnerException is T) && predicate((T)ex.InnerException);
        }
    }
}
