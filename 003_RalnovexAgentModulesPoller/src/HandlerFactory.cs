/*
 * Builds the poller's two agent modules from concrete adapter factories. CreatePollerStateHandler
 * gives PollerStateHandler a PollerTcpClient aimed at a fixed loopback endpoint.
 * CreatePollerLifetimeHandler chains a JSON configuration repository, an INI settings writer, a
 * process factory with a 45-second stop timeout and a task factory into a WatchManager, which
 * PollerLifetimeHandler drives. The caller's cancellation token goes to the WatchManager. The
 * repository path is resolved first, and resolving it creates the poller module data directory
 * when it is missing.
 */
#region References

using System;
using System.IO;
using System.Net;
using System.Threading;
using Ralnovex.Agent.Adapters.Net;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Ralnovex.Agent.Modules.Poller.Handlers.Lifetime;
using Ralnovex.Agent.Modules.Poller.Handlers.State;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.IO;
using Ralnovex.Common.Utils.Adapters.Threading;
using TimeSpan = System.TimeSpan;

#endregion

namespace Ralnovex.Agent.Modules.Poller
{
  internal static class HandlerFactory
  {
    public static IAgentModule CreatePollerStateHandler()
    {
      var tcpClientFactory = new TcpClientFactory();
      var streamReaderFactory = new StreamReaderFactory();

      var ep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 87);
      var stateHandler =
        new PollerStateHandler(new PollerTcpClient(tcpClientFactory, ep, streamReaderFactory));

      return stateHandler;
    }

    public static IAgentModule CreatePollerLifetimeHandler(CancellationToken cancellationToken)
    {
      var processFactory = new ProcessFactory();
      var delayFactory = new DelayFactory();
      var directoryInfoFactory = new DirectoryInfoFactory();
      var fileStreamFactory = new FileStreamFactory();

      // Resolved before the repository is built; the call creates the data directory on the way,
      // so the repository's file path has an existing parent.
      var configurationRepositoryPath = GetConfigurationRepositoryPath();

      // How long a stopping poller may take to exit before it is killed.
      var pollerStopTimeout = TimeSpan.FromSeconds(45);
      var configurationRepository =
        new ConfigurationRepository<PollerConfigurationResponse>(configurationRepositoryPath, fileStreamFactory, directoryInfoFactory);

      var iniFileSettingsWriter = new IniFileSettingsWriter(fileStreamFactory, directoryInfoFactory);
      // The same PollerEnvironment instance is shared by the process factory and the task factory.
      var pollerEnvironment = new PollerEnvironment(directoryInfoFactory);
      var pollerProcessFactory =
        new PollerProcessFactory(pollerStopTimeout, processFactory, delayFactory, pollerEnvironment);
      var pollerTaskFactory = new PollerTaskFactory(pollerProcessFactory, pollerEnvironment, iniFileSettingsWriter);

      var pollerComparer = new PollerConfigurationEqualityComparer();
      var watchManager = new WatchManager<PollerConfiguration>(pollerTaskFactory, pollerComparer, cancellationToken);

      var handler = new PollerLifetimeHandler(configurationRepository, watchManager);

      return handler;
    }

    private static string GetConfigurationRepositoryPath()
    {
      var pollerEnvironment = new PollerEnvironment(new DirectoryInfoFactory());
      var dirInfoPath = pollerEnvironment.GetPollerModuleDataPath();
      // Directory.CreateDirectory also creates any missing parent folders; the returned path is
      // that folder joined with configuration.json.
      if (!Directory.Exists(dirInfoPath))
      {
        Directory.CreateDirectory(dirInfoPath);
      }

      var configurationRepositoryPath = Path.Combine(dirInfoPath, "configuration.json");
      return configurationRepositoryPath;
    }
  }
}
