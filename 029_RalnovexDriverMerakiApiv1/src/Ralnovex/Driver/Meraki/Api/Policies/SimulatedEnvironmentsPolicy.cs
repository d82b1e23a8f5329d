/*
 * Builds a lookup of simulated environments keyed by API key ignoring case; a null list gives an
 * empty dictionary, and duplicate or null keys throw from ToDictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Driver.Meraki.Api.Policies
{
    sealed class SimulatedEnvironmentsPolicy
    {
        public static Dictionary<string, v1.Simulation.SimulatedEnvironment> CreateDefault(IList<v1.Simulation.SimulatedEnvironment> environment)
        {
            return environment != null ?
                environment.ToDictionary(
                    e => e.ApiKey,
                    e => e, System.StringComparer.OrdinalIgnoreCase) :
                new Dictionary<string, v1.Simulation.SimulatedEnvironment>();
        }
    }
}
