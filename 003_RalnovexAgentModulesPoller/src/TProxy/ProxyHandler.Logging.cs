#region References

using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralnovex.Agent.Modules.Poller.LogMessages;

#endregion

namespace Ralnovex.Agent.Modules.Poller.TProxy
{
  internal partial class ProxyHandler
  {
    /// <summary>
    /// Logs the poller's messages, read from the body of its log post, to the poller logger at
    /// their own levels.
    /// </summary>
    private void LogPollerMessages(Task<string> content)
    {
      var messages = JsonConvert.DeserializeObject<PollerLogMessages>(content.Result);

      LogMessagesToLog4Net(messages.DebugMessages, this.pollerLog.Debug);
      LogMessagesToLog4Net(messages.InfoMessages, this.pollerLog.Info);
      LogMessagesToLog4Net(messages.WarnMessages, this.pollerLog.Warn);
      LogMessagesToLog4Net(messages.ErrorMessages, this.pollerLog.Error);
    }
  }
}
