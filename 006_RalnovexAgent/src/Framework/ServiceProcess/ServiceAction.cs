using System;
using System.Diagnostics;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// Action to take on failure.
	/// </summary>
	[DebuggerDisplay( "{Type} {Delay}" )]
	public sealed class ServiceAction
	{
		/// <summary>
		/// When to take the action.
		/// </summary>
		public TimeSpan Delay
		{
			// Written to the service as whole milliseconds, so any fraction of a millisecond is
			// rounded away.
			get;
			set;
		}

		/// <summary>
		/// The type of action to take.
		/// </summary>
		public RestartAction Type
		{
			get;
			set;
		}
	}
}
