/*
 * Agent and test id pair that keys polling metrics.
 */
using System;
using System.Diagnostics;

namespace Ralnovex.Driver.ThousandEyes {

	[DebuggerDisplay( "AgentId: {" + nameof( AgentId ) + "}, TestId: {" + nameof( TestId ) + "}" )]
	public readonly struct TestDataKey {
		public TestDataKey( int agentId, int testId ) {
			AgentId = agentId;
			TestId = testId;
		}

		/// <summary>
		/// Convert.ToInt32 turns a null string into 0 and throws FormatException for text such as
		/// "abc".
		/// </summary>
		public TestDataKey( string agentId, string testId )
			: this( Convert.ToInt32( agentId ), Convert.ToInt32( testId ) ) {
		}

		public int AgentId { get; }
		public int TestId { get; }
	}
}
