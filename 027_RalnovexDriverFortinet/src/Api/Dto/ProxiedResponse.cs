/*
 * Holds what one target device returned through the proxy. Its reply metadata is read from plain
 * and snake_case keys, and its payload is a typed list.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public sealed class ProxiedResponse<T>
	{
		[JsonProperty("build")]
		public int Build { get; set; }

		[JsonProperty("http_method")]
		public string HttpMethod { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }

		/// <summary>
		/// Results may arrive as one object, an array or null. The converter turns each into a
		/// list, and null gives an empty list rather than null.
		/// </summary>
		[JsonConverter(typeof(SingleOrListConverter))]
		[JsonProperty("results")]
		public List<T> Results { get; set; }

		[JsonProperty("serial")]
		public string Serial { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("vdom")]
		public string VDom { get; set; }

		[JsonProperty("version")]
		public string Version { get; set; }
	}
}
