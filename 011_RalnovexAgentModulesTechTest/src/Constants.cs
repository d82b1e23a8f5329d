/*
 * Defines the module's name as a compile-time constant string.
 */
namespace Ralnovex.Agent.Modules.TechTest
{
    public static class Constants
    {
        public const string ModuleName = "TechTest";
    }
}
