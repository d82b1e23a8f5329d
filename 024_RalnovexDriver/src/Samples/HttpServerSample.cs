using System;
using System.Net;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Samples
{
	/// <summary>
	/// Watch type-specific sample object for watch 'httpServer http-output'
	/// (e.g interfaceName='httpServer http-output', watchSubtype='http', sampleType='http-server')
	/// </summary>
	/// <seealso cref="Sample" />
	public sealed class HttpServerSample : Sample
	{
		public HttpServerSample()
			: base(WatchType.HttpServer)
		{
		}

		/// <summary>Gets or sets the DNS time.</summary>
		/// <value>The DNS time.</value>
		[Newtonsoft.Json.JsonProperty("dnsTime", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public TimeSpan DnsTime { get; set; }

		/// <summary>Gets or sets the error code.</summary>
		/// <value>The error code.</value>
		[Newtonsoft.Json.JsonProperty("errorCode", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public HttpServerErrorCode ErrorCode { get; set; }

		/// <summary>Gets or sets the HTTP status code.</summary>
		/// <value>The HTTP status code.</value>
		[Newtonsoft.Json.JsonProperty("statusCode", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>Gets or sets the total transaction time.</summary>
		/// <value>The total transaction time.</value>
		[Newtonsoft.Json.JsonProperty("totalTime", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public TimeSpan TotalTime { get; set; }
	}
}
