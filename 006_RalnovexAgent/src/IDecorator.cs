namespace Ralnovex.Agent {
    /// <summary>
    /// Contravariant in T, so a decorator written for a base class can be used wherever a decorator
    /// of a derived class is expected.
    /// </summary>
    public interface IDecorator<in T> where T : class {
        /// <summary>
        /// Adds more functionality to object <paramref name="obj" />.
        /// </summary>
        /// <param name="obj">instance object to be decorated</param>
        void Decorate(T obj);
    }
}
