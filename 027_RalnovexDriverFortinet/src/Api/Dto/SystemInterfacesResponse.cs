/*
 * Types each device's results as string-keyed dictionaries of interfaces, filled by
 * SingleOrListConverter.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;

	public class SystemInterfacesResponse : ProxiedDeviceResponse<Dictionary<string, SystemInterfaces>>
	{
	}
}
