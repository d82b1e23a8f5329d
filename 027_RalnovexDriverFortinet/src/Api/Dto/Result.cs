/*
 * Models one entry of a response's result list: a status and url, with the generic subclass adding
 * typed data.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;
	using System.Diagnostics;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	[DebuggerDisplay("Url: {Url}")]
	public abstract class Result
	{
		public ResponseStatus Status { get; set; }

		public string Url { get; set; }
	}

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public sealed class Result<T> : Result
	{
		/// <summary>
		/// A single object, an array or null in JSON all become a list here; null becomes an empty
		/// list.
		/// </summary>
		[JsonConverter(typeof(SingleOrListConverter))]
		public IReadOnlyList<T> Data { get; set; }
	}
}
