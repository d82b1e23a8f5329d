/*
 * Caches one zero-length array per type T and returns it to every Empty caller.
 */
namespace Ralnovex.Agent.Utils
{
    public static class Array<T>
    {
        private static readonly T[] empty = new T[0];
        public static T[] Empty
        {
            get { return empty; }
        }
    }
}
