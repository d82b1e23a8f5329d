/*
 * Holds the simulated environments and reads them from a JSON file with Newtonsoft's default
 * serializer settings.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Simulation
{
    public class SimulationConfiguration
    {
        public SimulationConfiguration()
        {
            // The list starts empty, so a configuration built in code, or JSON that omits the
            // list, has no null Environments.
            Environments = new List<SimulatedEnvironment>();
        }

        public List<SimulatedEnvironment> Environments { get; set; }

        public static SimulationConfiguration Load(string path)
        {
            using (var stream = File.OpenText(path))
            {
                return (SimulationConfiguration)JsonSerializer.CreateDefault().Deserialize(stream, typeof(SimulationConfiguration));
            }
        }
    }
}
