using System;
using System.IO;
using Microsoft.Win32;
using Ralnovex.Common.Messaging.Msmq;
using Xunit;

// The tests share one agent queue, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnovex.Agent.Tests
{
    /// <summary>
    /// A private registry and queue folder for this test run, with MSMQ recorded as installed and
    /// the agent queue created, as stubs/msmq-setup.sh does for a program.
    /// </summary>
    internal static class QueueEnvironment
    {
        internal const string AgentQueuePath = @".\private$\hl-agent";

        private static readonly Lazy<string> root = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "ralnovex-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("MSMQ_ROOT", Path.Combine(folder, "msmq"));
            Directory.CreateDirectory(Path.Combine(folder, "msmq"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters", "CurrentBuild", "6.3.9600");
            MsmqFactory.Default.CreateQueue(AgentQueuePath);
            return folder;
        });

        internal static string Root => root.Value;

        /// <summary>
        /// Empties the agent queue and its subqueues, so that a test starts from no messages.
        /// </summary>
        internal static void Clear()
        {
            Assert.NotNull(Root);
            MsmqFactory.Default.PurgeQueue(AgentQueuePath, true);
        }
    }
}
