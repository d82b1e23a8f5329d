/*
 * Serializable update request holding the packages to install and their UpdateTimeout, both
 * required. Two obsolete settable spans are seeded from the timeout at construction: the download
 * span is copied, and the test span is start plus stop. With the default 5 plus 5 minutes, that
 * gives 10.
 */
using System;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class UpdateMessage
	{
		private TimeSpan downloadTimeout;
		private TimeSpan testTimeout;

		public UpdateMessage(PackageCollection packages, UpdateTimeout timeout)
		{
			if (packages == null) throw new ArgumentNullException("packages");
			if (timeout == null) throw new ArgumentNullException("timeout");

			Packages = packages;
			Timeout = timeout;

			downloadTimeout = Timeout.Download;
			testTimeout = Timeout.ServiceStart + Timeout.ServiceStop;
		}

		public PackageCollection Packages { get; private set; }

		public UpdateTimeout Timeout { get; private set; }

		/// <summary>
		/// Setting either obsolete span leaves Timeout unchanged, and Timeout is what UpdateModule
		/// reads. Negative values throw.
		/// </summary>
		[Obsolete ("This property is only provided for compatibility with 7.4.4 agents.")]
		public TimeSpan DownloadTimeout
		{
			get { return downloadTimeout; }
			set
			{
				if (value < TimeSpan.Zero) throw new ArgumentOutOfRangeException("value", "DownloadTimeout must be >= 0 ms.");

				downloadTimeout = value;
			}
		}

		[Obsolete ("This property is only provided for compatibility with 7.4.4 agents.")]
		public TimeSpan TestTimeout
		{
			get { return testTimeout; }
			set
			{
				if (value < TimeSpan.Zero) throw new ArgumentOutOfRangeException("value", "TestTimeout must be >= 0 ms.");

				testTimeout = value;
			}
		}
	}
}
