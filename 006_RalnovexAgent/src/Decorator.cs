using System;


namespace Ralnovex.Agent
{
    /// <summary>
    /// Encapsulates common behaviour for the Decorator pattern.
    /// </summary>
    public abstract class Decorator<T> : IDecorator<T>
        where T : class
    {
        /// <summary>
        /// The decorator this one forwards to. It is null at the innermost end of a chain, and also
        /// before the decorator has been linked.
        /// </summary>
        private IDecorator<T> innerDecorator;


        /// <summary>
        /// Creates a decorated pipeline from a list of supplied decorators such that the decorators are executed in order. If an
        /// exception is thrown, the caller must not attempt to use the existing decorators again because some will be in an
        /// unknown state.
        /// </summary>
        /// <param name="decorators">An array of decorators (i.e., all will be non-null; there will be at least one element in the
        /// array). The array must not be modified; the caller must not use the decorators themselves after invoking this
        /// method.</param>
        /// <returns>The outermost decorator to use.</returns>
        /// <exception cref="ArgumentException">At least one of the decorators is used by another pipeline.
        /// </exception>
        public static Decorator<T> CreatePipeline(params Decorator<T>[] decorators)
        {
            if (decorators == null)
                throw new ArgumentNullException("decorators");
            if (decorators.Length == 0)
                throw new ArgumentException("At least one decorator must be specified.");
            foreach (Decorator<T> decorator in decorators)
            {
                if (decorator == null)
                    throw new ArgumentNullException("decorators", "The decorators contains a null decorator.");
                // A non-null inner decorator means this decorator is already linked into a chain.
                // All checks run before any linking, so a rejected call leaves every decorator
                // untouched.
                if (decorator.innerDecorator != null)
                    throw new ArgumentException("One of the decorators does not have a null inner decorator");
            }

            // Links run from the back. For [a, b, c]: c wraps b, b wraps a, and c is returned. The
            // first element keeps no inner decorator.
            for (int i = decorators.Length - 1; i > 0; i--)
            {
                decorators[i].innerDecorator = decorators[i - 1];
            }

            return decorators[decorators.Length - 1];
        }


        /// <summary>
        /// Main decorator entry point. If not overridden by a decorator, it calls the 'InnerDecorator' decorator if available.
        /// </summary>
        public virtual void Decorate(T obj)
        {
            // Every level rejects null, so a null argument never reaches an inner decorator.
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (innerDecorator != null)
            {
                innerDecorator.Decorate(obj);
            }
        }
    }
}
