/*
 * Summary of one poller task as returned in a task list. It is both a data contract and
 * [Serializable], and its PollerTaskType holds Unknow (0) when it is never set.
 */
using System;
using System.Runtime.Serialization;

using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	[DataContract]
	[JsonCompressed]
	[Serializable]
	public sealed class PollerTaskResponse
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public PollerTaskType PollerTaskType { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Status { get; set; }

		[DataMember]
		public bool IsSick { get; set; }

		[DataMember]
		public bool IsAgent { get; set; }

		[DataMember]
		public int WatchId { get; set; }
	}
}
