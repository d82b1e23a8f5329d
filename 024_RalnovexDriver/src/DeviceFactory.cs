using JetBrains.Annotations;
namespace Ralnovex.Driver
{
    /// <summary>
    /// Factory class for creating devices.
    /// </summary>
    public sealed class DeviceFactory
    {
        private readonly DeviceSerializer serializer;

        /// <summary>
        /// Initialises a new instance of the <see cref="DeviceFactory" /> class.
        /// </summary>
        public DeviceFactory()
        {
            serializer = new DeviceSerializer();
        }

        /// <summary>
        /// Creates a new device of the specified type.
        /// </summary>
        [UsedImplicitly]
        public T Create<T>() where T : IDevice, new()
        {
            return new T();
        }

        public T Create<T>(string id) where T : IDevice
        {
            // T must have a public constructor taking a single string. Otherwise Activator throws
            // MissingMethodException.
            return (T) System.Activator.CreateInstance(typeof(T), id);
        }

        /// <summary>
        /// Creates the device from the specified JSON.
        /// </summary>
        [UsedImplicitly]
        public IDevice Create(string json)
        {
            // Parsing is delegated to the one DeviceSerializer created with this factory.
            return serializer.Deserialize(json);
        }
    }
}
