/*
 * Lists two radio bands, numbered from 1, so the enum's default value of 0 matches neither band.
 */
namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal enum RadioFrequency
    {
        Band2400MHz = 1,
        Band5000MHz = 2,
    }
}
