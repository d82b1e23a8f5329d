/*
 * A run queries the client once and builds a fresh controller model. The model has one child
 * device per agent with at least one selected test. Tests come from a map keyed by agent and
 * account group, and agents left with no tests get no device.
 */
namespace Ralnovex.Driver.ThousandEyes
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Api.V6;
	using Api.V6.Tests;
	using Ralnovex.Driver.Network;

	/// <summary>
	/// Discovers the agents that run the account group's ping and HTTP server tests: each agent a
	/// device whose link carries those tests, as the controller's options select them.
	/// </summary>
	internal sealed class Discovery : Ralnovex.Driver.Discovery.Discovery
	{
		/// <summary>
		/// The id of an agent's link, which carries its tests.
		/// </summary>
		public const string LinkId = "agent";

		private readonly Controller controller;
		private readonly IApiClient client;

		public Discovery(Controller controller, IApiClient client)
			: base(controller.Name)
		{
			this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
			this.client = client ?? throw new ArgumentNullException(nameof(client));
		}

		protected override async Task<IDevice> DiscoverAsync(CancellationToken cancellationToken)
		{
			DiscoveryData data = await client.QueryDiscoveryDataAsync(cancellationToken);
			// A new Controller rather than the configured one, so only its id, name and children
			// are filled and its settings stay at their defaults.
			var model = new Controller(controller.Id) { Name = controller.Name };

			foreach (Api.V6.Agents.Agent agent in data.Agents)
			{
				// If AccountGroupId is set, only that group's entries count. A test listed under
				// several groups keeps only its first copy. Example: test 7 under groups 1 and 2
				// for one agent with no group set gives one test "7".
				List<Test> tests = data.Tests
					.Where(entry => entry.Key.AgentId == agent.AgentId && (controller.AccountGroupId == null || entry.Key.AccountGroupId == controller.AccountGroupId))
					.SelectMany(entry => entry.Value)
					.Where(IsDiscovered)
					.GroupBy(test => test.TestId)
					.Select(group => group.First())
					.ToList();
				if (tests.Count == 0)
				{
					continue;
				}

				// Every device has exactly one link, always with the same id, and all of the
				// agent's tests go on it.
				var link = new NetworkInterface(LinkId) { Name = agent.AgentName, IsApiPolled = true, PollInterval = Poller.PollInterval };
				link.PerformanceTests.AddRange(tests.Select(test => new PerformanceTest(test.TestId.ToString())
				{
					Name = test.TestName,
					From = agent.AgentName,
					Type = test.IsPingTest() ? PerformanceTestType.Precision : PerformanceTestType.HttpServer,
					PollInterval = Poller.PollInterval,
				}));

				// The device id is the agent id as text. IP is the first address, or null when the
				// list is null or empty.
				var device = new Device(agent.AgentId.ToString())
				{
					Enabled = true,
					Name = agent.AgentName,
					Host = new HostDetails { Name = agent.AgentName, IP = agent.IPAddresses?.FirstOrDefault() },
					Location = string.IsNullOrEmpty(agent.Location) ? null : new Location(agent.Location) { Name = agent.Location },
				};
				device.Interfaces.Add(link);
				// Each device is added as its own one-element array.
				model.Children.Add(new IDevice[] { device });
			}

			return model;
		}

		/// <summary>
		/// A ping test needs the ping option Enabled, and an HTTP server test needs the HTTP option
		/// Enabled; any other kind of test is never discovered.
		/// </summary>
		private bool IsDiscovered(Test test) =>
			test.IsPingTest() ? controller.AutoDiscoverICMPPing == AutoDiscoverICMPPingOptions.Enabled :
			test.IsHttpServerTest() && controller.AutoDiscoverHttpServer == AutoDiscoverHttpServerOptions.Enabled;
	}
}
