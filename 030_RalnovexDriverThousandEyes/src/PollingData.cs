/*
 * Immutable holder for one polling result: agents by id, and end-to-end and HTTP server metrics by
 * agent and test.
 */
using System.Collections.Generic;
using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web;

namespace Ralnovex.Driver.ThousandEyes {
	public sealed class PollingData {
		/// <summary>
		/// No null checks, because the ApiClient failure path builds an instance with all three
		/// members null.
		/// </summary>
		public PollingData( IReadOnlyDictionary<int, Agent> agents, IReadOnlyDictionary<TestDataKey, IReadOnlyList<EndToEndMetrics>> endToEndMetrics,
		                    IReadOnlyDictionary<TestDataKey, IReadOnlyList<HttpServerMetrics>> httpServerMetrics ) {
			Agents = agents;
			EndToEndMetrics = endToEndMetrics;
			HttpServerMetrics = httpServerMetrics;
		}

		public IReadOnlyDictionary<int, Agent> Agents { get; }
		public IReadOnlyDictionary<TestDataKey, IReadOnlyList<EndToEndMetrics>> EndToEndMetrics { get; }
		public IReadOnlyDictionary<TestDataKey, IReadOnlyList<HttpServerMetrics>> HttpServerMetrics { get; }
	}
}
