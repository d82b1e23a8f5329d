/*
 * Immutable holder for a discovery result: account groups, agents, and supported tests indexed by
 * account group and agent. It rejects null collections at construction.
 */
using System;
using System.Collections.Generic;
using Ralnovex.Driver.ThousandEyes.Api.V6.Administrative;
using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

namespace Ralnovex.Driver.ThousandEyes {
	public sealed class DiscoveryData {
		public DiscoveryData( IReadOnlyList<AccountGroup> accountGroups, IReadOnlyList<Agent> agents, IReadOnlyDictionary<TestKey, List<Test>> tests ) {
			AccountGroups = accountGroups ?? throw new ArgumentNullException( nameof( accountGroups ) );
			Agents = agents ?? throw new ArgumentNullException( nameof( agents ) );
			Tests = tests ?? throw new ArgumentNullException( nameof( tests ) );
		}

		public IReadOnlyList<AccountGroup> AccountGroups { get; }
		public IReadOnlyList<Agent> Agents { get; }
		/// <summary>
		/// The dictionary is read-only, but its List values can still be changed by holders.
		/// </summary>
		public IReadOnlyDictionary<TestKey, List<Test>> Tests { get; }
	}
}
