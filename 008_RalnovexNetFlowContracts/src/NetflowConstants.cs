namespace Ralnovex.NetFlow.Contracts
{
	/// <summary>
	/// Constants used by both Netflow Service and Agent.
	/// </summary>
	public static class NetflowConstants
	{
		/// <summary>
		/// How old the application data must be to be considered for requesting a new snapshot from netflow.
		/// </summary>
		public const int AppDiscoveryConfigurationMinutes = 10;
		/// <summary>
		/// Flow period for PfR, VpnSla, AppVis.
		/// </summary>
		public const int HighResolutionFlowMinutes = 10;
		/// <summary>
		/// How old the watch data must be to be considered for requesting a new snapshot from netflow.
		/// </summary>
		public const int NetFlowWatchConfigurationMinutes = 5;
		/// <summary>
		/// The leading dot addresses a private queue on the local machine, so the agent and service
		/// must run on the same host to share it.
		/// </summary>
		public const string MSMQ_IPADDRESS_QUEUE_NAME = @".\private$\Netflow_DNS_Lookup"; //indicate that MSMQ is local
		public const int DefaultNetflowDnsTtlHours = 48;
		/// <summary>
		/// Minus one is passed as the per-run limit on queue messages; what it means is decided by
		/// the code that reads it.
		/// </summary>
		public const int DefaultNetflowAllQueueMessagesPerRun = -1;
		public const int IPAddressBeforeDeDuplicationThreshold = 100000;
		public const string RequestNetFlowWatchConfigurationAction = "RequestNetFlowWatchConfiguration";
		public const string ApplicationDiscoveryConfigurationRequestAction = "ApplicationDiscoveryConfigurationRequest";

		public const string AggregationFileExtension = "aggregation";
		public const string PartialFileExtension = "partial";

		/// <summary>
		/// Resolved on each access under the machine-wide application data folder, so every account
		/// on the host gets the same path.
		/// </summary>
		public static string AggregationDataPath => System.IO.Path.Combine(
			System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
			@"belvoLio\Ralnovex\Agent\Modules\NetFlow");

		public static class SeenFlow
		{
			public const string ConfigurationRequestAction = "SeenFlowConfigurationRequest";
			/// <summary>
			/// A static field that is not read-only, so any code can replace the shared interval at
			/// run time.
			/// </summary>
			public static System.TimeSpan ConfigurationRequestInterval = System.TimeSpan.FromMinutes(10);
		}
	}
}
