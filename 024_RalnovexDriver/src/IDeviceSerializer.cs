/*
 * Converts devices and watches to and from JSON. It works with strings or JObject, offers typed
 * reads, reads a named resource from an assembly, clones devices, and merges JSON with a device
 * and type name.
 */
using System.Collections.Generic;
using System.Reflection;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver
{
    public interface IDeviceSerializer
    {
        IDevice Clone(IDevice device);

        IDevice Deserialize(string json);

        IDevice Deserialize(JObject obj);

        T Deserialize<T>(string json);

        T Deserialize<T>(string json, out string type);

        T Deserialize<T>(string resourceName, Assembly assembly);

        string Merge(IDevice device, string type, string json);

        string Serialize(IDevice device);

        IEnumerable<string> Serialize(IEnumerable<IDevice> devices);

        string Serialize(IEnumerable<Watch> watches);

        IDevice ToObject(JObject obj);
    }
}
