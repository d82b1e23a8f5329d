namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;

	/// <summary>
	/// Provides factory methods for creating an <see cref="HttpClient"/>
	/// configured for use with the ThousandEyes API.
	/// </summary>
	internal sealed class HttpClientFactory
	{
		private readonly string baseUri;
		private readonly string bearerToken;
		private readonly int maxServerConnections;
		private readonly bool ignoreCertificateErrors;

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpClientFactory"/> class.
		/// </summary>
		/// <param name="baseUri">The base URI of the ThousandEyes API to use.</param>
		/// <param name="bearerToken">The bearer token used to authenticate the client.</param>
		/// <param name="maxServerConnections">The number of maximum concurrent connections to remote endpoints.</param>
		/// <param name="ignoreCertificateErrors">Whether the server certificate is accepted whatever its errors.</param>
		public HttpClientFactory(
			string baseUri,
			string bearerToken,
			int maxServerConnections,
			bool ignoreCertificateErrors)
		{
			if (baseUri == null)
			{
				throw new ArgumentNullException(nameof(baseUri));
			}

			// The parsed value is discarded; the string is kept and parsed again in Create.
			if (!Uri.TryCreate(baseUri, UriKind.Absolute, out var uri))
			{
				throw new FormatException(baseUri + " must be an absolute URI.");
			}

			if (string.IsNullOrEmpty(bearerToken))
			{
				throw new ArgumentNullException(nameof(bearerToken));
			}

			// The value becomes MaxConnectionsPerServer, which needs at least one connection.
			if (maxServerConnections < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(maxServerConnections), "Must be at least 1.");
			}

			this.baseUri = baseUri;
			this.bearerToken = bearerToken;
			this.maxServerConnections = maxServerConnections;
			this.ignoreCertificateErrors = ignoreCertificateErrors;
		}

		/// <summary>
		/// Creates a new <see cref="HttpClient"/> instance that may be used
		/// to access the ThousandEyes API. <see cref="HttpClient"/> instances
		/// are thread-safe and can be reused.
		/// </summary>
		/// <returns>The configured <see cref="HttpClient"/> instance.</returns>
		public HttpClient Create()
		{
			// Decompression is done by the handler, matching the gzip and deflate Accept-Encoding
			// headers added below.
			var clientHandler = new HttpClientHandler
			{
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				MaxConnectionsPerServer = maxServerConnections
			};

			if (ignoreCertificateErrors)
			{
				clientHandler.ServerCertificateCustomValidationCallback =
					(message, cert, chain, errors) => true;
			}

			// The handler is owned by the client and disposed with it.
			var client = new HttpClient(clientHandler);

			// Every request carries the bearer token, so one client serves one account.
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.bearerToken);
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
			client.BaseAddress = new Uri(this.baseUri);

			return client;
		}
	}
}
