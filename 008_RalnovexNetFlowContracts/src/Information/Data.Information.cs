namespace Ralnovex.NetFlow.Contracts.Information
{
	#region Using Directives

	using System.Runtime.Serialization;
	using Ralnovex.NetFlow.Contracts;
	#endregion

	/// <summary>
	/// Configuration of the SeenFlow module.
	/// </summary>
	[DataContract]
	public sealed class SeenFlowConfiguration
	{
		/// <summary>
		/// Defaults to false when the member is absent from the serialized data.
		/// </summary>
		[DataMember]
		public bool Enabled { get; set; }
	}
}
