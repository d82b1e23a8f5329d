namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// XML Serializer for Aruba Airwave DTOs
    /// </summary>
    internal static class ArubaXmlSerializer<T>
        where T : class
    {
        /// <summary>
        /// The aruba XML serializer
        /// </summary>
        private static XmlSerializer arubaXmlSerializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Deserializes the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        internal static T Deserialize(string input)
        {
            // The serializer is built once per T in the static field and reused for every call.
            // The reader is disposed even when deserialization throws.
            using (var sr = new StringReader(input))
            {
                return (T)arubaXmlSerializer.Deserialize(sr);
            }
        }
    }
}
