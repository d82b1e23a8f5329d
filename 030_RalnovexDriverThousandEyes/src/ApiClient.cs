/*
 * Wraps an IApi to gather two data sets: discovery data (account groups, agents, and tests grouped
 * by account group and agent) and polling data (agents, plus end-to-end and HTTP server metrics
 * grouped by agent and test). Downloads that do not depend on each other are started together and
 * awaited with Task.WhenAll. Per-test downloads go through TaskLimiter into a ConcurrentBag and
 * are grouped into dictionaries afterwards. The optional account group id is passed on every API
 * call except the account group list. ApiClientFactory checks the connection settings and builds
 * the HTTP client, policy and API that an ApiClient wraps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Ralnovex.Driver.ThousandEyes.Api.V6;
using Ralnovex.Driver.ThousandEyes.Api.V6.Administrative;
using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web;
using Ralnovex.Driver.Tasks;

namespace Ralnovex.Driver.ThousandEyes {
	internal sealed class ApiClient : IApiClient {
		/// <summary>
		/// A null api or log throws at once; accountGroupId and maxTasks are stored without checks,
		/// and maxTasks caps the concurrent per-test metric requests.
		/// </summary>
		public ApiClient( IApi api, ILog log, int? accountGroupId = null, int maxTasks = 100 ) {
			this.api = api ?? throw new ArgumentNullException( nameof( api ) );
			this.log = log ?? throw new ArgumentNullException( nameof( log ) );

			this.accountGroupId = accountGroupId;
			this.maxTasks = maxTasks;
		}

		/// <summary>
		/// The test list must arrive before details are requested, because one detail call is made
		/// per listed test.
		/// </summary>
		public async Task<DiscoveryData> QueryDiscoveryDataAsync( CancellationToken cancellationToken = default( CancellationToken ) ) {

			// Agents and Account Groups do not depend on anything so start these tasks up right away.
			Task<List<Agent>> agentsTask = QueryAgentsAsync( cancellationToken );
			Task<List<AccountGroup>> accountGroupsTask = QueryAccountGroupsAsync( cancellationToken );

			// To get all tests, we need to call the test list, followed by the details of each test.
			Task<Dictionary<int, Test>> testsTask = QueryTestListAsync( cancellationToken );

			// Wait for agents, account groups, and tests to all download before we use data from all three lists to figure out what each device should see.
			await Task.WhenAll( agentsTask, accountGroupsTask, testsTask );

			List<Agent> agents = agentsTask.Result;
			List<AccountGroup> accountGroups = accountGroupsTask.Result;
			Dictionary<int, Test> testItems = testsTask.Result;

			// Add the test details to the test list
			List<Test> tests = await QueryTestDetailsAsync( testsTask.Result.Values, cancellationToken );

			// Each test lists the devices that are licensed to see it. The API send it in terms of "account" and "agentID" so we generate the
			// account group + agent tuple for each license.
			var data = new Dictionary<TestKey, List<Test>>();
			// Tests failing IsSupportedTestType add no keys. Example: a test shared with account
			// groups 1 and 2 and run by agents 5 and 7 is added under (1,5), (1,7), (2,5) and
			// (2,7).
			foreach ( Test test in tests.Where( detail => detail.IsSupportedTestType() ) ) {
				foreach ( SharedWithAccount account in test.SharedWithAccounts ) {
					foreach ( Agent agent in test.Agents ) {
						var key = new TestKey( account.Aid, agent.AgentId );

						if ( !data.TryGetValue( key, out List<Test> list ) ) {
							list = new List<Test>();
							data[key] = list;
						}

						// The stored value is the test-list entry with the detail's id, not the
						// detail object; a detail id missing from testItems throws
						// KeyNotFoundException.
						list.Add( testItems[test.TestId] );
					}
				}
			}

			return new DiscoveryData( accountGroups, agents, data );
		}

		/// <summary>
		/// Failures inside a single test's download only leave that test out. Any exception that
		/// reaches the catch is logged and becomes a PollingData whose three members are all null,
		/// so callers check for null instead of catching.
		/// </summary>
		public async Task<PollingData> QueryPollingDataAsync( IEnumerable<int> endToEndTestIds, IEnumerable<int> httpServerTestIds, DateTime from, DateTime to,
		                                                      CancellationToken cancellationToken ) {
			try {
				Task<List<Agent>> agentsTask = QueryAgentsAsync( cancellationToken );
				Task<IReadOnlyDictionary<TestDataKey, IReadOnlyList<EndToEndMetrics>>> endToEndMetricsTask = QueryEndToEndDataAsync( endToEndTestIds, from, to, cancellationToken );
				Task<IReadOnlyDictionary<TestDataKey, IReadOnlyList<HttpServerMetrics>>> httpServerMetricsTask = QueryHttpServerDataAsync( httpServerTestIds, from, to, cancellationToken );

				await Task.WhenAll( agentsTask, endToEndMetricsTask );

				// A duplicate AgentId makes ToDictionary throw, which the catch below turns into
				// the all-null result.
				Dictionary<int, Agent> agents = agentsTask.Result.ToDictionary( a => a.AgentId );

				return new PollingData( agents, endToEndMetricsTask.Result, httpServerMetricsTask.Result );
			}
			catch ( Exception exception ) {
				log.Error( "Could not get polling data for agents: ", exception );
				return new PollingData( null, null, null );
			}
		}

		/// <summary>
		/// Metrics come from data.Web.HttpServer and are keyed by the test id in data.Web.Test.
		/// </summary>
		private Task<IReadOnlyDictionary<TestDataKey, IReadOnlyList<HttpServerMetrics>>> QueryHttpServerDataAsync( IEnumerable<int> testIds, DateTime from, DateTime to,
		                                                                                                            CancellationToken cancellationToken ) {
			return QueryTestDataAsync<HttpServerData, HttpServerMetrics>( testIds, from, to,
			                           QueryHttpServerDataAsync, data => data.Web.HttpServer, data => data.Web.Test, cancellationToken );
		}

		/// <summary>
		/// Every exception, cancellation included, is logged and swallowed, so one failed test only
		/// drops its own data from the bag.
		/// </summary>
		private async Task QueryHttpServerDataAsync( int testId, DateTime from, DateTime to, ConcurrentBag<HttpServerData> results, CancellationToken cancellationToken ) {
			try {
				HttpServerData data = await api.TestData.GetHttpServerDataAsync( testId, from, to, accountGroupId, cancellationToken );
				results.Add( data );
			}
			catch ( Exception exception ) {
				log.Error( $"Could not get HTTP server data for test {testId}: ", exception );
			}
		}

		private Task<IReadOnlyDictionary<TestDataKey, IReadOnlyList<EndToEndMetrics>>> QueryEndToEndDataAsync( IEnumerable<int> testIds, DateTime from, DateTime to,
		                                                                                                       CancellationToken cancellationToken ) {
			return QueryTestDataAsync<EndToEndData, EndToEndMetrics>( testIds, from, to,
			                           QueryEndToEndDataAsync, data => data.Net.Metrics, data => data.Net.Test, cancellationToken );
		}

		/// <summary>
		/// Same swallow-and-log rule as the HTTP server query; metrics come from data.Net.Metrics.
		/// </summary>
		private async Task QueryEndToEndDataAsync( int testId, DateTime from, DateTime to, ConcurrentBag<EndToEndData> results, CancellationToken cancellationToken ) {
			try {
				EndToEndData data = await api.TestData.GetEndToEndDataAsync( testId, from, to, accountGroupId, cancellationToken: cancellationToken );
				results.Add( data );
			}
			catch ( Exception exception ) {
				log.Error( $"Could not get end-to-end data for test {testId}: ", exception );
			}
		}

		/// <summary>
		/// Setup needs only the account group list; API exceptions reach the caller.
		/// </summary>
		public async Task<List<AccountGroup>> QuerySetupDataAsync( CancellationToken cancellationToken ) {
			List<AccountGroup> accountGroups = await QueryAccountGroupsAsync( cancellationToken );
			return accountGroups;
		}

		private async Task<List<AccountGroup>> QueryAccountGroupsAsync( CancellationToken cancellationToken ) {
			AccountGroupList result = await api.Administrative.GetAccountGroupsAsync( cancellationToken );
			return result.AccountGroups.ToList();
		}

		/// <summary>
		/// The bag is read only after every query has finished, so grouping never sees a
		/// half-filled set.
		/// </summary>
		private async Task<IReadOnlyDictionary<TestDataKey, IReadOnlyList<TMetrics>>> QueryTestDataAsync<TData, TMetrics>(
			IEnumerable<int> testIds, DateTime from, DateTime to, TestQuery<TData> query, Func<TData, IEnumerable<TMetrics>> metricsAccessor,
			Func<TData, Test> testAccessor, CancellationToken cancellationToken
		) where TData : TestData where TMetrics : Metrics {
			// Call the query method for each id while at the same time limiting the number of calls in flight.
			var results = new ConcurrentBag<TData>();
			await TaskLimiter.RunAsync( testIds, maxTasks, ( test, token ) => query( test, from, to, results, token ), cancellationToken );

			// Take each test data set and pull out the metrics from each agent. 
			var records = new Dictionary<TestDataKey, IList<TMetrics>>();
			foreach ( TData data in results ) {
				foreach ( TMetrics metrics in metricsAccessor( data ) ) {
					// Example: data for test 10 with metrics from agents 3, 3 and 4 gives (3,10)
					// with two entries and (4,10) with one. Duplicate test ids merge into the same
					// lists, and order within a list follows the unordered ConcurrentBag.
					var key = new TestDataKey( metrics.AgentId, testAccessor( data ).TestId );

					if ( !records.TryGetValue( key, out IList<TMetrics> list ) ) {
						list = new List<TMetrics>();
						records.Add( key, list );
					}

					list.Add( metrics );
				}
			}

			// List<TMetrics> implements IReadOnlyList<TMetrics>, so the cast only changes the
			// view.
			return records.ToDictionary( entry => entry.Key, entry => (IReadOnlyList<TMetrics>) entry.Value );
		}

		private async Task<Dictionary<int, Test>> QueryTestListAsync( CancellationToken cancellationToken ) {
			TestList tests = await api.Tests.GetTestsAsync( accountGroupId, cancellationToken );
			// A TestId that appears twice in the list makes ToDictionary throw ArgumentException.
			return tests.Test.ToDictionary( test => test.TestId );
		}

		private async Task<List<Agent>> QueryAgentsAsync( CancellationToken cancellationToken ) {
			AgentList agents = await api.Agents.GetAgentsAsync( accountGroupId, cancellationToken );
			return agents.Agents.ToList();
		}

		/// <summary>
		/// At most 20 detail calls run at once, a fixed limit independent of maxTasks. Errors are
		/// not caught here. Each response is a TestList, and their entries are flattened into one
		/// list.
		/// </summary>
		private async Task<List<Test>> QueryTestDetailsAsync( IEnumerable<Test> tests, CancellationToken cancellationToken ) {
			var results = new ConcurrentBag<TestList>();
			await TaskLimiter.RunAsync( tests, 20, async ( test, token ) => {
					TestList details = await api.Tests.GetTestDetailsAsync( test.TestId, accountGroupId, token );
					results.Add( details );
				}, cancellationToken );
			List<Test> data = results.SelectMany( result => result.Test ).ToList();
			return data;
		}

		private readonly IApi api;
		/// <summary>
		/// Passed through unchanged, null included, to the API calls.
		/// </summary>
		private readonly int? accountGroupId;
		private readonly ILog log;
		/// <summary>
		/// The concurrency cap used only by QueryTestDataAsync.
		/// </summary>
		private readonly int maxTasks;

		/// <summary>
		/// Per-test queries add to a shared bag rather than returning a value, so a failed test
		/// simply adds nothing.
		/// </summary>
		private delegate Task TestQuery<TData>( int test, DateTime from, DateTime to, ConcurrentBag<TData> results, CancellationToken cancellationToken );
	}

	public sealed class ApiClientFactory {
		/// <summary>
		/// Checks run in the order written, and the first one to fail throws. maxServerConnections
		/// goes to the HTTP client factory, while the returned ApiClient keeps its default maxTasks
		/// of 100.
		/// </summary>
		public IApiClient Create( string baseUri, string bearerToken, int maxServerConnections, bool ignoreCertificateErrors, ILog log,
		                          Api.V6.Serialization.ISerializer serializer, int? accountGroupId = null ) {
			if ( baseUri == null ) {
				throw new ArgumentNullException( nameof( baseUri ) );
			}

			// A relative value such as "api/v6" fails here with FormatException.
			if ( !Uri.TryCreate( baseUri, UriKind.Absolute, out Uri _ ) ) {
				throw new FormatException( $"{baseUri} must be an absolute URI." );
			}

			// An empty token is rejected with ArgumentNullException, just like null.
			if ( string.IsNullOrEmpty( bearerToken ) ) {
				throw new ArgumentNullException( nameof( bearerToken ) );
			}

			if ( maxServerConnections < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( maxServerConnections ), "Must be at least 1." );
			}

			if ( log == null ) {
				throw new ArgumentNullException( nameof( log ) );
			}

			if ( serializer == null ) {
				throw new ArgumentNullException( nameof( serializer ) );
			}

			var policySettings = PolicyFactory.CreateDefaultPolicySettings();
			var policy = policyFactory.Create( baseUri, bearerToken, policySettings, log );

			var httpClientFactory = new HttpClientFactory( baseUri, bearerToken, maxServerConnections, ignoreCertificateErrors );
			HttpClient client = httpClientFactory.Create();

			var api = new Api.V6.Api( client, policy, log, serializer );

			return new ApiClient( api, log, accountGroupId );
		}

		/// <summary>
		/// One instance is shared by every Create call; each call still builds a new HttpClient and
		/// policy.
		/// </summary>
		private static readonly PolicyFactory policyFactory = new PolicyFactory();
	}
}
