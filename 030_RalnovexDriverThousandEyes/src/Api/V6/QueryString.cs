/*
 * Builds the query part of a request URI from named parameters. Each WithParameter overload checks
 * its value, formats it as text and stores it by name, then returns the same instance so calls
 * chain from Build, and ToString joins the stored pairs. Setting the same name twice keeps only
 * the last value.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Net;
	using System.Text;
	using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;

	internal sealed class QueryString
	{
		/// <summary>
		/// Keyed by parameter name, so a later WithParameter call with the same name overwrites the
		/// earlier value.
		/// </summary>
		private readonly Dictionary<string, string> parameters;

		private QueryString()
		{
			parameters = new Dictionary<string, string>();
		}

		/// <summary>
		/// Each read creates a new empty builder, so chains started from separate reads never share
		/// parameters.
		/// </summary>
		public static QueryString Build
		{
			get { return new QueryString(); }
		}

		public override string ToString()
		{
			if (parameters == null || parameters.Count == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();

			foreach (KeyValuePair<string, string> kvp in this.parameters)
			{
				string name = kvp.Key;
				string value = kvp.Value;

				// Pairs with an empty name or value are skipped. Only the first emitted pair gets
				// the "?" prefix, so a builder with nothing usable yields an empty string.
				if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
				{
					sb.Append(sb.Length == 0 ? "?" : "&");
					sb.Append(name);
					sb.Append("=");
					sb.Append(value);
				}
			}

			return sb.ToString();
		}

		public QueryString WithParameter(string name, DateTime value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// Format: YYYY-MM-DDTHH:MM:SS
			parameters[name] = value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

			return this;
		}

		public QueryString WithParameter(string name, Enum value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (value == null)
			{
				// Allow null enums to be passed as a value to the query-string so we
				// can control the endpoint servicing the results instead of the consumer.
				return this;
			}

			string enumName;

			if (!EnumUtil.TryGetEnumName(value, out enumName))
			{
				throw new InvalidEnumArgumentException(String.Format("Cannot get enum name: {0}", value));
			}

			// Only enum names are URL-encoded; the other overloads store their formatted text as
			// is.
			parameters[name] = WebUtility.UrlEncode(enumName);

			return this;
		}

		public QueryString WithParameter(string name, int? value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// A null value adds nothing and leaves any earlier value stored under this name in
			// place.
			if (!value.HasValue)
			{
				return this;
			}

			if (value < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(value), "Value must be >= 0.");
			}

			parameters[name] = value.ToString();

			return this;
		}

		public QueryString WithParameter(string name, TimeSpan value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (value < TimeSpan.Zero)
			{
				throw new ArgumentOutOfRangeException(nameof(value), "Value must be >= 0.");
			}

			// Stored as whole and fractional seconds, e.g. 90 seconds gives "90" and 1.5 seconds
			// gives "1.5".
			parameters[name] = value.TotalSeconds.ToString(CultureInfo.InvariantCulture);

			return this;
		}
	}
}
