#region References

using System.Diagnostics.CodeAnalysis;
using Ralnovex.Common.Utils;

#endregion

namespace Ralnovex.Agent.Modules.Poller
{
  /// <summary>
  /// Process entry point; runs the module as a Windows service.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal static class Program
  {
    // ReSharper disable once RedundantNameQualifier
    private static void Main()
    {
      // The framework logs before this assembly does, so the configuration is read here.
      log4net.Config.XmlConfigurator.Configure();
      WindowsService.Run<PollerAgentService>();
    }
  }
}
