/*
 * Carries a numeric status code and message; GetErrors treats any code other than ErrorCode.Ok as
 * an error.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Diagnostics;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	[DebuggerDisplay("Message: {Message} Code: {Code}")]
	public sealed class ResponseStatus
	{
		public int Code { get; set; }

		public string Message { get; set; }
	}
}
