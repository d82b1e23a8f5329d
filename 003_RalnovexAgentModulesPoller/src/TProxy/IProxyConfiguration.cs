/*
 * Exposes proxy settings: listening and target endpoints, the compression type, URL blacklist and
 * whitelist collections, and a check that decides per request URI whether compression may apply.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ralnovex.Agent.Modules.Poller.TProxy.Compression;

namespace Ralnovex.Agent.Modules.Poller.TProxy
{
   internal interface IProxyConfiguration
   {
      DnsEndPoint ListenEndpoint { get; }

      DnsEndPoint TargetEndpoint { get; }

      CompressionType CompressionType { get; }

      IEnumerable<Uri> CompressionUrlBlacklist { get; }

      IEnumerable<Uri> CompressionUrlWhitelist { get; }

      bool CanCompressUrl(Uri requestUri);
   }
}
