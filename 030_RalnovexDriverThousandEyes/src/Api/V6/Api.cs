namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	using System.Net.Http;
	using System.Threading;
	using System.Threading.Tasks;
	using Polly;
	using Administrative;
	using Agents;
	using log4net;
	using Serialization;
	using TestData;
	using Tests;

	/// <summary>
	/// An implementation of the ThousandEyes API client.
	/// </summary>
	public sealed class Api : ApiBase, IApi
	{
		/// <summary>
		/// The default ThousandEyes API base URI.
		/// </summary>
		public const string DefaultBaseUri = "https://api.thousandeyes.com/v6/";

		/// <summary>
		/// Initializes a new instance of the <see cref="Api"/> class.
		/// </summary>
		/// <param name="client">The HTTP client to use for making requests.</param>
		/// <param name="policy">The policy to use for retrying requests.</param>
		/// <param name="log">The log to write messages to.</param>
		/// <param name="serializer">The serializer to use for parsing API responses.</param>
		public Api(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer)
			: base(client, policy, log, serializer)
		{
			Administrative = new AdministrativeApi(client, policy, log, serializer);
			Agents = new AgentsApi(client, policy, log, serializer);
			TestData = new TestDataApi(client, policy, log, serializer);
			Tests = new TestsApi(client, policy, log, serializer);
		}

		/// <summary>
		/// Gets the client for ThousandEyes' Administrative endpoint.
		/// </summary>
		public IAdministrativeApi Administrative { get; }

		/// <summary>
		/// Gets the client for ThousandEyes' Agents endpoint.
		/// </summary>
		public IAgentsApi Agents { get; }

		/// <summary>
		/// Gets the client for ThousandEyes' TestData endpoint.
		/// </summary>
		public ITestDataApi TestData { get; }

		/// <summary>
		/// Gets the client for ThousandEyes' Tests endpoint.
		/// </summary>
		public ITestsApi Tests { get; }

		public Task<Status> GetStatusAsync(CancellationToken cancellationToken)
		{
			// Relative to the client's base address, which is expected to end in a slash so the
			// last segment of the base is kept.
			return GetAsync<Status>("status.json", cancellationToken);
		}
	}
}
