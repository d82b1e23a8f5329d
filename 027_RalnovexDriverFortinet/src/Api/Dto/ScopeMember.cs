/*
 * Holds a name and vdom pair read from JSON, as listed in a WAN profile's scope members.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Diagnostics;

	using Newtonsoft.Json;

	/// <inheritdoc />
	[DebuggerDisplay("Name: {Name} VDom: {VDom}")]
	public sealed class ScopeMember
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("vdom")]
		public string VDom { get; set; }
	}
}
