// ReSharper disable UnusedMember.Global

namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	/// <summary>
	/// String keys naming poller settings. Code that compares against them sees the literal values,
	/// whose casing mixes camelCase and PascalCase, so a case-sensitive match must use them exactly
	/// as written.
	/// </summary>
	public static class PollerSetting
	{
		public const string AgentAuthentication = "AgentAuthentication";
		public const string ConfigChangePollSecs = "configChangePollSecs";
		public const string ConfigMiniValidateDelaySecs = "configMiniValidateDelaySecs";
		/// <summary>
		/// The key is all lower case, unlike the constant name.
		/// </summary>
		public const string Debugfile = "debugfile";
		public const string ForceWalkNextValidate = "forceWalkNextValidate";
		public const string HcCountersTrigger = "hcCountersTrigger";
		public const string IgnoreWiFiCongestionPps = "ignoreWiFiCongestionPPS";
		public const string IntervalPCentWrap = "intervalPCentWrap";
		public const string MaxValidateLimit = "maxValidateLimit";
		public const string PerfMonCsvFileWrite = "PerfMonCsvFileWrite";
		public const string PerfMonFilePath = "PerfMonFilePath";
		public const string PerfMonIntervalMins = "PerfMonIntervalMins";
		/// <summary>
		/// The dot is part of the key string itself.
		/// </summary>
		public const string PollerHttpLogEnabled = "pollerHttpLog.Enabled";
		/// <summary>
		/// Alias of PerfMonFilePath: both constants hold the same key, so either one refers to the
		/// same setting.
		/// </summary>
		public const string PollerPerfMonPath = PerfMonFilePath;
		public const string Post = "post";
		public const string Log = "log";
		public const string Server = "server";
		/// <summary>
		/// The constant names differ from their keys here: ServerHttp is "forceHttpRagConnect" and
		/// RalnovexServer is "hlserver".
		/// </summary>
		public const string ServerHttp = "forceHttpRagConnect";
		public const string RalnovexServer = "hlserver";
		public const string SetPiPrecisionPartialOnNoData = "setPIPrecisionPartialOnNoData";
		public const string SnmpQueueLength = "snmpQueueLength";
		public const string SpreadWatchPolls = "spreadWatchPolls";
		public const string SuppressUdpSendThread = "suppressUdpSendThread";
		public const string TaskDelayLogMSecs = "taskDelayLogMSecs";
		public const string ValidateSpreadMaxMins = "validateSpreadMaxMins";
		public const string ValidateSpreadOffsetMins = "validateSpreadOffsetMins";
	}
}
