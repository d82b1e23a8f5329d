namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Net.Http;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web;
	using Ralnovex.Driver.Policies;
	using log4net;
	using Newtonsoft.Json.Linq;
	using Polly;
	using Serialization;

	/// <summary>
	/// Base implementation for API calls.
	/// </summary>
	public abstract class ApiBase
	{
		/// <summary>
		/// The client is shared across calls and is not disposed here.
		/// </summary>
		private readonly HttpClient client;
		private readonly ILog log;
		private readonly AsyncPolicy<HttpResponseMessage> policy;
		private readonly ISerializer serializer;

		/// <summary>
		/// Initializes a new instance of the ApiBase class.
		/// </summary>
		/// <param name="client">The HTTP client to use for making requests.</param>
		/// <param name="policy">The policy to use for retrying requests.</param>
		/// <param name="log">The log to write messages to.</param>
		/// <param name="serializer">The serializer to use for parsing API responses.</param>
		protected ApiBase(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer)
		{
			this.client = client ?? throw new ArgumentNullException(nameof(client));
			this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
			this.log = log ?? throw new ArgumentNullException(nameof(log));
			this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
		}

		/// <summary>
		/// Asynchronously issues a HTTP GET request.
		/// </summary>
		/// <typeparam name="T">The return type.</typeparam>
		/// <param name="uri">The requestUri to use when getting the response.</param>
		/// <param name="cancellationToken">The cancellation token used to cancel the request.</param>
		/// <param name="transformer">An optional transformation operation.</param>
		/// <returns>A task that represents the asynchronous operation.</returns>
		protected async Task<T> GetAsync<T>(
			string uri,
			CancellationToken cancellationToken,
			Action<JObject> transformer = null)
		{
			if (uri == null)
			{
				throw new ArgumentNullException(nameof(uri));
			}

			// Only relative URIs are accepted, so the client's base address always supplies the
			// host for the first page.
			if (!Uri.TryCreate(uri, UriKind.Relative, out var requestUri))
			{
				throw new ArgumentException("Must be a valid relative URI", nameof(uri));
			}

			// Hmm... some endpoints are paginated via the `next`
			// link found in the response envelope. If such a
			// response is encountered, we will issue a new
			// GET request for the `next` link until the
			// queries have been exhausted.
			List<T> data = new List<T>();
			bool moreItems = true;

			var stopWatch = new Stopwatch();
			var serializationStopwatch = new Stopwatch();
			var totalDeserializationTime = TimeSpan.Zero;

			log.DebugFormat("Start: GET {0}", uri);
			stopWatch.Start();

			while (moreItems)
			{
				// Each page goes through the retry policy separately; a failure on a later page
				// discards pages already read.
				using (var response = await client
					.GetAsync(requestUri, policy, null, log, cancellationToken))
				{
					// The body is read on failure so the service's error text travels with the
					// exception.
					if (!response.IsSuccessStatusCode)
					{
						int statusCode = (int)response.StatusCode;

						string content;

						try
						{
							content = response.Content != null
								? await response.Content.ReadAsStringAsync()
								: string.Empty;
						}
						catch (Exception ex)
						{
							// The cancellation token was cancelled after the response was returned
							// but before the content was returned. We can return immediately
							// since the operation has been cancelled.
							cancellationToken.ThrowIfCancellationRequested();

							throw new HttpException(
								statusCode,
								String.Format("[{0}] failed to read content from {1}.", statusCode, uri),
								ex);
						}

						throw new HttpContentException(
							(System.Net.HttpStatusCode)statusCode,
							String.Format("[{0}] Query error for {1}.", statusCode, uri),
							content);
					}

					serializationStopwatch.Restart();
					T item = await this.serializer.DeserializeAsync<T>(response, transformer);
					serializationStopwatch.Stop();
					// Deserialization time is summed across pages and logged apart from the total.
					totalDeserializationTime += serializationStopwatch.Elapsed;

					data.Add(item);

					// Later pages follow the absolute link from the envelope, not the base
					// address.
					moreItems = HasMorePages(item, out requestUri);
				}
			}

			stopWatch.Stop();

			log.DebugFormat(
				"End: GET {0}. Pages: {1}. Total Elapsed: {2}. Deserialization Elapsed: {3}",
				uri,
				data.Count,
				stopWatch.Elapsed,
				totalDeserializationTime);

			// An unpaged type yields exactly one item, which Merge returns as is.
			return Merge(data);
		}

		/// <summary>
		/// Only responses implementing IPagedData of the same type can be paginated; anything else
		/// stops after one page.
		/// </summary>
		private static bool HasMorePages<T>(T response, out Uri uri)
		{
			IPagedData<T> item = response as IPagedData<T>;

			if (item != null)
			{
				if (item.Pages?.Next != null)
				{
					uri = new Uri(item.Pages.Next, UriKind.Absolute);
					return true;
				}
			}

			uri = null;
			return false;
		}

		/// <summary>
		/// Later pages are folded into the first page object, which is returned. Pages is cleared
		/// so the merged result no longer points at a next page. An empty list yields default(T).
		/// </summary>
		private static T Merge<T>(IList<T> items)
		{
			if (items.Count == 0)
			{
				return default(T);
			}

			T merged = items[0];

			if (items.Count > 1)
			{
				var data = merged as IPagedData<T>;

				if (data != null)
				{
					foreach (T item in items.Skip(1))
					{
						data.Merge(item);
					}

					data.Pages = null;
				}
			}

			return merged;
		}
	}
}
