/*
 * Types the result data items of a response as typed proxied device data.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	public class ProxiedDeviceResponse<T> : Response<ProxiedData<T>>
	{
	}
}
