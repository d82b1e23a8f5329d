namespace Ralnovex.Common.Utils.Policy
{
    using System;

    /// <summary>
    /// A predicate for an exception of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the exception.</typeparam>
    internal class ExceptionPredicate<T> : IExceptionPredicate
        where T : Exception
    {
        /// <summary>
        /// The predicate delegate.
        /// </summary>
        private readonly Func<T, bool> predicate;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionPredicate{T}"/> class with the specified predicate.
        /// </summary>
        /// <param name="predicate">A predicate.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="predicate"/> is <see langword="null" />.</exception>
        public ExceptionPredicate(Func<T, bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            this.predicate = predicate;
        }

        /// <summary>
        /// Determines whether a given exception matches and condition held by the predicate.
        /// </summary>
        /// <param name="exception">An exception.</param>
        /// <returns>True if the exception matches, false otherwise.</returns>
        public bool Matches(Exception exception)
        {
            // The as cast makes exceptions of other types, and null, fail the match without ever
            // calling the predicate. Subclasses of T also match.
            T error = exception as T;
            return (error != null) && this.predicate(error);
        }
    }
}
