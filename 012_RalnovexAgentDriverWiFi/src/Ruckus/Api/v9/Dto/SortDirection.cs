/*
 * Sort order whose EnumMember values give the serialized strings DESC and ASC.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto
{
	public enum SortDirection
	{
		[EnumMember(Value="DESC")]
		Descending,
		
		[EnumMember(Value="ASC")]
		Ascending
	}
}
