/*
 * Exposes a fixed set of service recovery actions as a read-only list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// An immutable collection of service actions.
	/// </summary>
	public sealed class ServiceActionCollection : ReadOnlyCollection<ServiceAction>
	{
		/// <summary>
		/// Holds three default actions with zero delay, the count ServiceInfo requires when writing
		/// recovery settings.
		/// </summary>
		internal ServiceActionCollection()
			: this( new ServiceAction[3]
				{
					new ServiceAction(),
					new ServiceAction(),
					new ServiceAction()
				} )
		{
		}

		internal ServiceActionCollection( IList<ServiceAction> list )
			: base( list )
		{
		}
	}
}
