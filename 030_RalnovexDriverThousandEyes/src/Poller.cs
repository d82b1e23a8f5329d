/*
 * Turns each queued controller poll item into samples. OnPollAsync gathers the distinct ping and
 * HTTP server test ids from the controller's watches and fetches one batch of polling data for the
 * item's time window. It then builds uplink samples and performance samples from that batch and
 * hands each list to OnSamplesCollected. Missed or timed-out polls instead emit blue uplink blips
 * for every link-health watch and no performance samples.
 */
namespace Ralnovex.Driver.ThousandEyes
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using Api.V6;
	using Api.V6.Agents;
	using Api.V6.TestData.Network;
	using Api.V6.TestData.Web;
	using Ralnovex.Driver.Samples;
	using log4net;

	internal sealed class Poller : Ralnovex.Driver.Samples.Poller<Controller>
	{
		public static TimeSpan PollInterval = TimeSpan.FromMinutes(5);

		private readonly IApiClient client;

		public Poller(string name, int maxTasks, BlockingCollection<PollItem<Controller>> queue, IApiClient client)
			: base(name, maxTasks, queue)
		{
			if (client == null)
			{
				throw new ArgumentNullException("client");
			}

			this.client = client;
		}

		protected override async Task OnPollAsync(PollItem<Controller> item, CancellationToken cancellationToken)
		{
			IEnumerable<int> pingTests = GetTestIds(item, WatchType.Ping);
			IEnumerable<int> httpServerTests = GetTestIds(item, WatchType.HttpServer);
			DateTime to = item.SampleDate;
			// The window ends at the sample date and starts one second after the previous window
			// ended. For a 12:05:00 sample and a five-minute interval it covers 12:00:01 to
			// 12:05:00, so adjacent polls never share a boundary second.
			DateTime from = item.SampleDate - item.Interval + TimeSpan.FromSeconds(1);

			PollingData data =
				await client.QueryPollingDataAsync(pingTests, httpServerTests, from, to, cancellationToken);

			// Uplink samples are built before performance samples, and each set is passed on as a
			// separate batch.
			CreateUplinkSamples(item, data);
			CreatePerformanceTestSamples(item, data);
		}

		protected override Task OnPollMissedAsync(PollItem<Controller> item, CancellationToken cancellationToken)
		{
			OnPollError(item);
			return Task.CompletedTask;
		}

		protected override Task OnPollTimeoutAsync(PollItem<Controller> item, CancellationToken cancellationToken)
		{
			OnPollError(item);
			return Task.CompletedTask;
		}

		private void OnPollError(PollItem<Controller> item)
		{
			OnPollUplinksError(item);
		}

		private void OnPollUplinksError(PollItem<Controller> item)
		{
			// Every link-health watch under the controller gets a blue blip at the sample date,
			// because no agent state is known.
			List<LinkHealthSample> unknownSamples = item.Target.Children.Watches
				.Where(watch => watch.Type == WatchType.LinkHealth)
				.Select(watch => SampleBuilder
					.ForUplink(item.SampleDate, watch.Id)
					.Graph
						.BlueBlip()
					.Create())
				.ToList();

			log.InfoFormat(
				"Producing {0} uplink poll error samples(s) for '{1} ({2})'",
				unknownSamples.Count,
				item.Target.Name,
				item.Target.Id);

			OnSamplesCollected(unknownSamples);
		}

		private void CreateUplinkSamples(PollItem<Controller> item, PollingData data)
		{
			if (data.Agents == null)
			{
				// Without agent data no state can be judged, so this falls back to the same blue
				// blips as a failed poll.
				OnPollUplinksError(item);
				return;
			}

			List<Sample> samples = new List<Sample>();

			foreach (Device agent in item.Target.Children.OfType<Device>())
			{
				// Device ids must parse as integers to match the agent dictionary keys; any other
				// id throws out of OnPollAsync.
				int agentId = int.Parse(agent.Id);
				// Only the first link-health watch of a device receives the uplink sample, and
				// devices without one are skipped.
				Watch testWatch = agent.Watches.OfType(WatchType.LinkHealth).FirstOrDefault();

				if (testWatch == null)
				{
					continue;
				}

				Api.V6.Agents.Agent source;

				// An agent that is missing from the response gets a maroon blip.
				if (!data.Agents.TryGetValue(agentId, out source))
				{
					Sample sample = SampleBuilder
						.ForUplink(item.SampleDate, testWatch.Id)
						.Graph
							.MaroonBlip()
						.Create();

					samples.Add(sample);
					continue;
				}

				// Handle Enterprise and Cloud Agents
				EnterpriseAgent enterpriseAgent = source as EnterpriseAgent;

				if (enterpriseAgent != null)
				{
					Sample sample = CreateEnterpriseAgentUplinkSample(item, testWatch.Id, enterpriseAgent);
					samples.Add(sample);
				}
				else if (source is CloudAgent)
				{
					Sample sample = CreateCloudAgentUplinkSample(item, testWatch.Id);
					samples.Add(sample);
				}
				else
				{
					// Agents that are neither enterprise nor cloud agents are logged and get no
					// uplink sample.
					log.WarnFormat(
						"Error producing uplink samples for agent '{0} ({1})' on controller '{2} ({3})'. {4} agents are not supported.",
						source.AgentName,
						source.AgentId,
						item.Target.Name,
						item.Target.Id,
						source.AgentType);
				}
			}

			OnSamplesCollected(samples);
		}

		private void CreatePerformanceTestSamples(PollItem<Controller> item, PollingData data)
		{
			List<Sample> samples = new List<Sample>();

			foreach (Device agent in item.Target.Children.OfType<Device>())
			{
				IEnumerable<Sample> ping = CreatePingSamples(agent, data);
				samples.AddRange(ping);

				IEnumerable<Sample> httpServer = CreateHttpServerSamples(agent, data);
				samples.AddRange(httpServer);
			}

			OnSamplesCollected(samples);
		}

		/// <summary>
		/// Cloud agents always report as up with no blip, because no further state is checked for
		/// them.
		/// </summary>
		private static Sample CreateCloudAgentUplinkSample(PollItem<Controller> item, int watchId)
		{
			return SampleBuilder
				.ForUplink(item.SampleDate, watchId)
				.Graph
					.NoBlip()
				.Create();
		}

		private static Sample CreateEnterpriseAgentUplinkSample(
			PollItem<Controller> item,
			int watchId,
			EnterpriseAgent enterpriseAgent)
		{
			IUplinkBuilderState builder = SampleBuilder.ForUplink(item.SampleDate, watchId);

			// First check that the agent is enabled.
			if (!enterpriseAgent.Enabled)
			{
				return builder.Graph.MaroonBlip().Create();
			}

			// Now check the AgentState
			switch (enterpriseAgent.AgentState)
			{
			case AgentState.Online:
				return builder.Graph.NoBlip().Create();
			case AgentState.Offline:
				return builder.Graph.RedBlip().Create();
			case AgentState.Disabled:
				return builder.Graph.MaroonBlip().Create();
			// Unrecognised states are logged and treated as down with a red blip, the same as
			// Offline.
			default:
				log.WarnFormat(
					"Agent '{0} ({1})' on controller '{2} ({3})'. {4} has an 'unknown' agent state. Assuming uplink is down.",
					enterpriseAgent.AgentName,
					enterpriseAgent.AgentId,
					item.Target.Name,
					item.Target.Id,
					enterpriseAgent.AgentType);
				return builder.Graph.RedBlip().Create();
			}
		}

		private static IEnumerable<Sample> CreateHttpServerSamples(Device agent, PollingData data)
		{
			if (data.HttpServerMetrics == null)
			{
				return Enumerable.Empty<Sample>();
			}

			List<Sample> samples = new List<Sample>();
			List<Watch> watches = agent.Watches.OfType(WatchType.HttpServer).ToList();

			foreach (Watch watch in watches)
			{
				// Metrics are looked up for each agent and test pair, so a test shared by several
				// agents yields separate samples for each agent.
				TestDataKey key = new TestDataKey(agent.Id, watch.ApiId);
				IReadOnlyList<HttpServerMetrics> metrics;

				if (!data.HttpServerMetrics.TryGetValue(key, out metrics))
				{
					log.InfoFormat(
						"No HTTP server data for test: {0} on agent: {1} ({2})",
						key.TestId,
						key.AgentId,
						agent.Name);
					continue;
				}

				// Every measurement round returned for the window becomes its own sample.
				foreach (HttpServerMetrics metric in metrics)
				{
					// NOTE:
					// ThousandEyes *should* be returning a DateTimeOffset here.
					// Unfortunately, it's always been a `DateTime` and they don't want to break anyone.
					// See: https://apidocs.thousandeyes.com/updates/2016-07-15-datetime-changes
					DateTime dt = metric.RoundId;
					// Seconds and smaller units are dropped and the kind is set to UTC without
					// converting the time, e.g. a round at 10:32:47 becomes 10:32:00 UTC.
					DateTime normalized =
						new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc);
					var sample = SampleBuilder
						.ForHttpServerSample(normalized, watch.Id)
						.WithDnsTime(TimeSpan.FromMilliseconds(metric.DnsTime))
						.WithErrorCode(Mapper.ToErrorCode(metric.ErrorType))
						.WithStatusCode((HttpStatusCode)metric.ResponseCode)
						.WithTotalTime(TimeSpan.FromMilliseconds(metric.TotalTime))
						.Create();

					samples.Add(sample);
				}
			}

			return samples;
		}

		private static IEnumerable<Sample> CreatePingSamples(Device agent, PollingData data)
		{
			if (data.EndToEndMetrics == null)
			{
				return Enumerable.Empty<Sample>();
			}

			List<Sample> samples = new List<Sample>();
			List<Watch> watches = agent.Watches.OfType(WatchType.Ping).ToList();

			foreach (Watch watch in watches)
			{
				TestDataKey key = new TestDataKey(agent.Id, watch.ApiId);
				IReadOnlyList<EndToEndMetrics> metrics;

				if (!data.EndToEndMetrics.TryGetValue(key, out metrics))
				{
					log.InfoFormat(
						"No end-to-end data for test: {0} on agent: {1} ({2})",
						key.TestId,
						key.AgentId,
						agent.Name);
					continue;
				}

				foreach (EndToEndMetrics metric in metrics)
				{
					// NOTE:
					// ThousandEyes *should* be returning a DateTimeOffset here.
					// Unfortunately, it's always been a `DateTime` and they don't want to break anyone.
					// See: https://apidocs.thousandeyes.com/updates/2016-07-15-datetime-changes
					DateTime dt = metric.RoundId;
					DateTime normalized =
						new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc);
					var sample = SampleBuilder
						.ForPrecisionSample(normalized, watch.Id)
						.WithJitter(metric.Jitter.GetValueOrDefault())
						.WithLatency(
							metric.AvgLatency.GetValueOrDefault(),
							metric.MaxLatency.GetValueOrDefault(),
							metric.MinLatency.GetValueOrDefault())
						.WithPacketLossPercentage(metric.Loss.GetValueOrDefault())
						.WhenSampleCollected()
						.Create();

					samples.Add(sample);
				}
			}

			return samples;
		}

		private static IEnumerable<int> GetTestIds(PollItem<Controller> item, WatchType watchType)
		{
			// Distinct ensures that a test watched on several agents is queried once. Each ApiId
			// must convert to an int, or the poll throws before any request is made.
			return DeviceExtensionMethods
				.Watches(item.Target.Children, watchType)
				.Select(watch => Convert.ToInt32(watch.ApiId))
				.Distinct();
		}
	}
}
