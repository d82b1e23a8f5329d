using System;
using System.Net.Http;
using log4net;
using Ralnovex.Driver.Extreme.Api;
using Ralnovex.Driver.Serialization;

namespace Ralnovex.Driver.Extreme
{
    /// <summary>
    /// An API client for an account: its own HttpClient on the API address, and the policies the
    /// policy factory keeps for that address and user.
    /// </summary>
    internal sealed class ApiFactory
    {
        public IExtremeApi Create(string apiUrl, string userName, string password, bool logJson, ILog log)
        {
            var baseAddress = apiUrl.EndsWith("/", StringComparison.Ordinal) ? apiUrl : apiUrl + "/";
            var client = new HttpClient { BaseAddress = new Uri(baseAddress) };
            var policy = PolicyFactory.Instance.Create(baseAddress, userName, password, PolicyFactory.CreateDefaultPolicySettings(), log);
            return new ExtremeApi(client, new TextSerializer(log, logJson), policy, log, () => DateTime.UtcNow);
        }
    }
}
