namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// Bytes received and sent, as the WiFi drivers' Traffic (012) counts them.
    /// </summary>
    public readonly struct Traffic
    {
        private const ulong bytesPerKB = 1000;

        public Traffic(ulong received, ulong sent)
        {
            Received = received;
            Sent = sent;
        }

        public ulong Received { get; }

        public ulong Sent { get; }

        /// <summary>
        /// From kilobytes (1000 bytes each, as 012's Traffic.FromKB).
        /// </summary>
        public static Traffic FromKB(ulong receivedKB, ulong sentKB) => new Traffic(receivedKB * bytesPerKB, sentKB * bytesPerKB);
    }
}
