namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System;

	/// <summary>
	///     Represents a filter to be applied a request before sending (optional)
	/// </summary>
	public sealed class VdomFilter : IQueryFilter
	{
		/// <summary>
		/// A null or empty vdom is sent as "root".
		/// </summary>
		public VdomFilter(string vdom) : base()
		{
			Vdom = vdom;
		}

		private string Vdom { get; }

		public string ToQueryString()
		{
			return "vdom=" + FormatVdom(Vdom);
		}

		
		public static string FormatVdom(string vdom)
		{
			// Surrounding spaces are trimmed; " dmz " becomes "dmz".
			return !string.IsNullOrEmpty(vdom) ? vdom.Trim() : "root";
		}
	}
}
