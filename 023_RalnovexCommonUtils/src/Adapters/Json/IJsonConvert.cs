/*
 * Converts objects to JSON text and JSON text back into a requested type.
 */
namespace Ralnovex.Common.Utils.Adapters.Json
{
    public interface IJsonConvert
    {
        T DeserializeObject<T>(string json);

        string SerializeObject(object obj);
    }
}
