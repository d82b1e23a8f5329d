/*
 * Holds the settings of the local HTTP proxy: a listen endpoint fixed to loopback, a target
 * endpoint, and the upload compression type. CanCompressUrl decides per request whether a body may
 * be compressed by mapping the request URI onto the listen base and testing it against URL prefix
 * sets. The whitelist is seeded from a default path list in the constructor, and the blacklist
 * starts empty.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Modules.Poller.TProxy.Compression;

#endregion

namespace Ralnovex.Agent.Modules.Poller.TProxy
{
  internal sealed class ProxyConfiguration : IProxyConfiguration
  {
    public const CompressionType DefaultCompressionType = CompressionType.None;
    public const ushort DefaultListenPort = 8080;
    public const ushort DefaultTargetPort = 443;
    public const string LocalHostName = "127.0.0.1";

    private static readonly string[] DefaultCompressionPathWhitelist =
    {
      "bin/api/"
    };

    private readonly ISet<Uri> compressionUrlWhitelist;
    private readonly ISet<Uri> compressionUrlBlacklist;

    internal ProxyConfiguration(
      string targetHost,
      ushort targetPort = DefaultTargetPort,
      ushort listenPort = DefaultListenPort,
      CompressionType compressionType = DefaultCompressionType
    )
    {
      // Whitespace-only hosts are rejected as well, with the same exception type.
      if (string.IsNullOrWhiteSpace(targetHost))
      {
        throw new ArgumentNullException(nameof(targetHost));
      }

      this.ListenEndpoint = new System.Net.DnsEndPoint(LocalHostName, listenPort);
      this.TargetEndpoint = new System.Net.DnsEndPoint(targetHost, targetPort);
      this.CompressionType = compressionType;

      var listenBaseUri = new UriBuilder(Uri.UriSchemeHttp, this.ListenEndpoint.Host, this.ListenEndpoint.Port).Uri;

      this.compressionUrlWhitelist = new HashSet<Uri>();
      this.compressionUrlBlacklist = new HashSet<Uri>();

      foreach (var path in DefaultCompressionPathWhitelist)
      {
        this.compressionUrlWhitelist.Add(new Uri(listenBaseUri, path));
      }
    }

    public System.Net.DnsEndPoint ListenEndpoint { get; }

    public System.Net.DnsEndPoint TargetEndpoint { get; }

    public CompressionType CompressionType { get; }

    public IEnumerable<Uri> CompressionUrlBlacklist => this.compressionUrlBlacklist;

    public IEnumerable<Uri> CompressionUrlWhitelist => this.compressionUrlWhitelist;

    public bool CanCompressUrl(Uri requestUri)
    {
      if (requestUri == null)
      {
        throw new ArgumentNullException(nameof(requestUri));
      }

      requestUri = new UriBuilder(requestUri)
      {
        Scheme = Uri.UriSchemeHttp,
        Host = this.ListenEndpoint.Host,
        Port = this.ListenEndpoint.Port
      }.Uri;

      // A blacklisted prefix overrides the whitelist, and CompressionType.None turns compression
      // off for every URL.
      return this.CompressionType != CompressionType.None
             && !this.CompressionUrlBlacklist.Any(url => url.IsBaseOf(requestUri))
             && this.CompressionUrlWhitelist.Any(url => url.IsBaseOf(requestUri));
    }
  }
}
