/*
 * Adds the numeric client id to the shared client model; ModelFactory sets it when building
 * clients from list responses.
 */
using System.Diagnostics;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Models
{
    [DebuggerDisplay("{Name} ({ClientId}) BytesReceived: {Traffic.Received} BytesSent: {Traffic.Sent}")]
    internal sealed class AerohiveClient : Client
    {
        #region Properties

        public long ClientId { get; internal set; }

        #endregion Properties
    }
}
