/*
 * Configures a private log4net repository from XML so that the batch HTTP appender sends to a
 * local HTTP listener on a free port. The test logs four events and waits up to 30 seconds for the
 * listener to finish receiving. It shuts the repository down, then checks the HTTP method, the
 * path, the key, the logger name and the first three messages the listener decoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using log4net.Config;
using log4net.Repository;
using Ralnovex.Log4Net.HttpLogAppender.Tools;
using Xunit;

namespace Ralnovex.Log4Net.HttpLogAppender.Tests
{
    public class AgentHttpBatchAppenderTests
    {
        [Fact]
        public async Task FlushPostsTheBatchCompressedWithTheKey()
        {
            // The port is freed before the listener binds it, so another process could take it in
            // between.
            var port = FreePort();
            var baseUrl = "http://127.0.0.1:" + port + "/";
            var errorLog = Path.Combine(Path.GetTempPath(), "appender-errors-" + Guid.NewGuid() + ".log");
            // bufferSize is 3 and four events are logged, which is why only the first three
            // messages are checked below. The short retry timeout and single retry keep a failed
            // send brief, and the error log gets a unique name for each run.
            var config = $@"<log4net>
  <appender name='http' type='Ralnovex.Log4Net.HttpLogAppender.Appender.AgentHttpBatchAppender, Ralnovex.Log4Net.HttpLogAppender'>
    <loggingBaseSendUrl value='{baseUrl}' />
    <extraUrlRouting value='api/logs/agent' />
    <accessKey value='key-123' />
    <compressData value='true' />
    <httpRetryTimeout value='00:00:01' />
    <httpRetryCount value='1' />
    <maxPendingQueueItems value='16' />
    <bufferSize value='3' />
    <layout type='log4net.Layout.PatternLayout'><conversionPattern value='%level %message' /></layout>
    <errorLogFileAppenderConfig>
      <file value='{errorLog}' />
      <layout type='log4net.Layout.PatternLayout'><conversionPattern value='%message%newline' /></layout>
    </errorLogFileAppenderConfig>
  </appender>
  <root><level value='ALL' /><appender-ref ref='http' /></root>
</log4net>";

            using (var listener = new HttpLocalListener(baseUrl))
            {
                listener.StartListener(false);
                // A fresh repository with a unique name keeps this configuration away from the
                // default repository and from other tests.
                var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
                var document = new XmlDocument();
                document.LoadXml(config);
                XmlConfigurator.Configure(repository, document.DocumentElement);
                var log = LogManager.GetLogger(repository.Name, "AgentTest");

                // The task is captured before logging so that a request arriving quickly cannot be
                // missed.
                var received = listener.HttpListenerCompletedTask.Task;
                log.Info("one");
                log.Warn("two");
                log.Error("three");
                log.Info("four");

                // Assert.Same passes only if the listener's task finished before the 30-second
                // delay did.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(30))));
                // Shutting down closes the appender before the listener's recorded fields are
                // read.
                repository.Shutdown();

                Assert.Equal("POST", listener.HttpAction);
                // The path is extraUrlRouting placed under the base URL's root path "/".
                Assert.Equal("/api/logs/agent", listener.RawUrl);
                Assert.Equal("key-123", listener.ApiAuthorisationToken);
                Assert.NotNull(listener.AgentLogMessageData);
                Assert.Equal("AgentTest", listener.AgentLogMessageData.LoggerName);
                Assert.Equal(new[] { "INFO one", "WARN two", "ERROR three" }, listener.AgentLogMessageData.LogMessages.Take(3).ToArray());
            }
        }

        /// <summary>
        /// Binding to port 0 makes the operating system choose a free loopback port, which is read
        /// back and released.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
