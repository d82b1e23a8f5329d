/*
 * Adds the numeric device id to the shared access point model; ModelFactory keys channel mappings
 * by it.
 */
using System.Diagnostics;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Models
{
    [DebuggerDisplay("Name: {Name,nq} ({DeviceId}) Identifier: {Identifier,nq} State: {State}")]
    internal sealed class AerohiveAccessPoint : AccessPoint
    {
        #region Properties

        public long DeviceId { get; internal set; }

        #endregion Properties
    }
}
