/*
 * Declares a cursor over queued messages that exposes the current entry as an object and can peek
 * it, dequeue it or move it, with results typed by message and handle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Messaging;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Common.Messaging
{
	public interface IMessageEnumerator<TMessageHandle> : IEnumerator<object>
	{
		ReceiveResult<T, TMessageHandle> DequeueCurrent<T>(MessagePropertyFilter propertyFilter);
		ReceiveResult<T, TMessageHandle> DequeueCurrent<T>();
		ReceiveResult<T, TMessageHandle> PeekCurrent<T>(MessagePropertyFilter propertyFilter);
		ReceiveResult<T, TMessageHandle> PeekCurrent<T>();
		TMessageHandle CurrentMessageHandle { get; }

		/// <summary>
		/// The target is typed to the MSMQ handle rather than TMessageHandle.
		/// </summary>
		void MoveCurrentTo(IMessageQueueReceiver<MsmqMessageHandle> targetQueue);
	}
}
