/*
 * Outbound channel that sends either a message object or a named action with an optional
 * time-to-live.
 */
namespace Ralnovex.Agent.Modules.NetFlow
{
    #region using

    using System;

    #endregion

    public interface IGateway
    {
        void Send(object message);

        void Send(string action, TimeSpan? timeToLive = null);
    }
}
