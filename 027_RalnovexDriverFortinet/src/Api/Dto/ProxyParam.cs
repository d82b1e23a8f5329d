/*
 * Describes a proxied call to one or more target devices: the action, the resource path, the
 * targets and a timeout. The constructor validates its inputs, then appends a query string to the
 * resource. That query string joins an optional filter's output with a format list built from the
 * JSON property names of an optional type.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	[DebuggerDisplay("Resource: {Resource} Action: {Action}")]
	public sealed class ProxyParam
	{
		/// <summary>
		/// Wraps the single target in a one-element array and defers to the main constructor.
		/// </summary>
		public ProxyParam(ApiMethod action, string resource, string target, IQueryFilter filter, Type format = null, int timeout = 60)
		: this(action, resource, new[] { target }, filter, format, timeout)
		{
		}

		public ProxyParam(ApiMethod action, string resource, IEnumerable<string> target, IQueryFilter filter, Type format = null, int timeout = 60)
		{
			if (resource == null)
			{
				throw new ArgumentNullException(nameof(resource));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			// Zero is allowed; only negative timeouts are rejected.
			if (timeout < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(timeout));
			}

			// Materializes the targets once, so the emptiness check and the stored array see the
			// same sequence; an empty sequence throws.
			var t = target.ToArray();

			if (t.Length == 0)
			{
				throw new ArgumentException("At least one target must me specified.", nameof(target));
			}

			Action = action;
			// Example: a filter yielding 'vdom=root' and no format turns
			// '/api/v2/monitor/vpn/ipsec' into '/api/v2/monitor/vpn/ipsec?vdom=root'.
			Resource = resource + ToQueryString(filter, format);
			Target = t;
			Timeout = timeout;
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public ApiMethod Action { get; }

		public string Resource { get; }

		public string[] Target { get; }

		public int Timeout { get; }

		private static string ToQueryString(IQueryFilter filter, Type format)
		{
			var filterString = filter?.ToQueryString();
			var formatString = format != null ? GetJsonFormatString(format) : null;

			var queryString = string.Join("&", 
				      new[] { filterString, formatString }
					  .Where(p => !string.IsNullOrEmpty(p)));

			// When both parts are null or empty no '?' is added, so the resource stays unchanged.
			return queryString.Length == 0 ? string.Empty : "?" + queryString;
		}

		private static string GetJsonFormatString(Type type)
		{
			// Two property names a and b give 'format=a|b'.
			var properties = type.GetJsonPropertyNames();
			var propertyNames = string.Join("|", properties);
			return "format=" + propertyNames;
		}
	}
}
