/*
 * Base response shape with an id, a list of results and a way to gather their error statuses.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;
	using System.Linq;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public abstract class Response<T> : IResponseDto
	{
		public int Id { get; set; }

		public IReadOnlyList<Result<T>> Result { get; set; }

		public IReadOnlyList<ResponseStatus> GetErrors()
		{
			// Returns a new empty list for null or empty results, never null.
			if (Result == null || Result.Count == 0)
			{
				return new List<ResponseStatus>();
			}

			// Get the erroring responses
			var errors = this.Result
				.Where(r => r.Status.Code != (int)ErrorCode.Ok)
				.Select(r => r.Status)
				.ToList();

			// For proxied payloads, also collects the non-Ok status of every inner device reply
			// with data. An outer Ok that wraps a failed device still reports an error.
			if (typeof(T).IsSubclassOf(typeof(ProxiedData)))
			{
				var others = this.Result
					.Where(r => r.Data != null)
					.SelectMany(r => r.Data)
					.OfType<ProxiedData>() // Get all inner proxied responses
					.Where(data => data.Status.Code != (int)ErrorCode.Ok)
					.Select(data => data.Status);
				errors.AddRange(others);
			}

			return errors;
		}
	}
}
