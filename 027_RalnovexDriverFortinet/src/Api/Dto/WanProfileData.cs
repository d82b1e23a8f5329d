/*
 * Holds one WAN profile's name, description, numeric oid, type and scope members. The scope list
 * is read from the key 'scope member', which contains a space.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;
	using System.Diagnostics;

	using Newtonsoft.Json;

	/// <inheritdoc />
	[DebuggerDisplay("Name: {Name} OID: {Oid}")]
	public sealed class WanProfileData
	{
		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("oid")]
		public int Oid { get; set; }

		[JsonProperty("scope member")]
		public List<ScopeMember> ScopeMembers { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
