using log4net.Core;
using System.Threading.Tasks;

namespace Ralnovex.Log4Net.HttpLogAppender.HttpSender
{
    /// <summary>
    /// Interface used to queue events for sending as messages to Ralnovex.
    /// </summary>
    internal interface IAppenderLogItemSender
    {
        /// <summary>
        /// Begins background sending; urlRoute may be null when no extra routing is configured.
        /// </summary>
        Task StartAsync(int timeoutFlushmSecs, string urlRoute);
        void Close();
        void AddEventsToQueue(LoggingEvent[] logEvent);
        /// <summary>
        /// True once the sender stops accepting events; Append then drops incoming events.
        /// </summary>
        bool IsClosedForEvents();
    }
}
