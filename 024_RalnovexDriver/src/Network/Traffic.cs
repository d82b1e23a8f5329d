namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// Bytes received and sent.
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
        /// From kilobytes (1000 bytes each).
        /// </summary>
        public static Traffic FromKB(ulong receivedKB, ulong sentKB) => new Traffic(receivedKB * bytesPerKB, sentKB * bytesPerKB);
    }
}
