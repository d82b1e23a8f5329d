/*
 * Declares a disposable queue identity by path and optional subqueue, plus an administration
 * contract adding label, size limit, purge and access-control management.
 */
using System;
using System.Collections.Generic;
using System.Messaging;

namespace Ralnovex.Common.Messaging
{
	public interface IMessageQueue : IDisposable
	{
		string Path { get; }
		string SubqueueName { get; }
		bool IsSubqueue { get; }
	}

	public interface IMessageQueueAdministration : IMessageQueue
	{
		string Label { get; set; }
		long? MaxQueueSize { get; set; }
		void Purge();

		ICollection<AccessControlEntry> GetPermissions();
		void SetPermissions(IEnumerable<AccessControlEntry> dacl);
		void ResetPermissions();
	}
}
