/*
 * Declares an empty entry point, so running the program does nothing.
 */
namespace Ralnovex.Agent.Driver
{
    internal class Program
    {
        private static void Main() { }
    }
}
