/*
 * Pair of account group and agent ids under which discovery groups tests.
 */
namespace Ralnovex.Driver.ThousandEyes {
	public readonly struct TestKey {
		public TestKey( int accountGroupId, int agentId ) {
			AccountGroupId = accountGroupId;
			AgentId = agentId;
		}

		public int AccountGroupId { get; }
		public int AgentId { get; }
	}
}
