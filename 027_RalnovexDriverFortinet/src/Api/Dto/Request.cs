/*
 * Base for every API request. It stores the session and method, plus a one-entry params array
 * whose dictionary holds the url and, when a fields type is given, that type's JSON property
 * names. Serialization orders session, method, then params, and omits a null session.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	[DebuggerDisplay("Url: {Url} Method: {Method}")]
	public abstract class Request
	{
		/// <summary>
		/// Serialized as a one-element array; Params exposes its only dictionary so subclasses can
		/// add entries such as 'data'.
		/// </summary>
		[JsonProperty("params", Order = 3)]
		private Dictionary<string, object>[] parameters;

		protected Request(ApiMethod method, string url, Type fields = null)
			: this(method, url, null, fields)
		{
		}

		protected Request(ApiMethod method, string url, string session, Type fields = null)
		{
			Method = method;
			Session = session;
			parameters = new[] { new Dictionary<string, object> { { "url", url } } };

			if (fields != null)
			{
				parameters[0].Add("fields", fields.GetJsonPropertyNames());
			}
		}

		[JsonProperty(Order = 1, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Session { get; }

		[JsonProperty(Order = 2)]
		[JsonConverter(typeof(StringEnumConverter))]
		public ApiMethod Method { get; }

		[JsonIgnore]
		public string Url
		{
			get
			{
				// Reads the live 'url' entry and gives an empty string when it is absent.
				var url = Params.TryGetValue("url", out var param) ?
					param.ToString() :
					string.Empty;

				return url;
			}
		}

		[JsonIgnore]
		public Dictionary<string, object> Params => parameters[0];
	}
}
