/*
 * Contracts for the factories that build HTTP content, supply HttpClients, create retry delays,
 * package queued events and read agent registry data, so each piece can be replaced separately.
 */
using Ralnovex.Log4Net.HttpLogAppender.Dtos;
using log4net.Appender;
using log4net.Core;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    public interface IAppenderHttpContentFactory
    {
        Task<HttpContent> CreateContentStreamAsync(Stream outputStream, AgentLogMessage logItem, bool compressData);
    }

    public interface IAppenderHttpClientFactory : IDisposable
    {
        HttpClient GetHttpClient();

        void RegenerateHttpClient();
    }

    public interface IRetryDelayFactory
    {
        /// <summary>
        /// attempt is the exponent of the back-off in RetryDelayFactory; the returned task ends
        /// when the delay elapses or the token is cancelled.
        /// </summary>
        Task MakeRetryDelayTask(int attempt);

        Task MakeCancellableDelayTask(TimeSpan delayTime);
    }

    public interface IAgentLogMessageFactory
    {
        AgentLogMessage PackageLogMessages(Dto.QueueLogMessageContainer events);
    }

    public interface IAgentRegistryReader
    {
        Factory.AgentRegistryReader.AgentRegistryData GetAgentRegistryInfo();
    }
}
