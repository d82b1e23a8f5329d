/*
 * Immutable, serializable set of three limits: download, service start and service stop. Equality
 * and the hash code compare the three values, so two instances built from the same spans are equal
 * and hash alike.
 */
using System;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class UpdateTimeout
	{
		/// <summary>
		/// Shared default: 15 minutes to download, 5 to start and 5 to stop.
		/// </summary>
		private static readonly UpdateTimeout defaultTimeout = new UpdateTimeout(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
		private readonly TimeSpan download;
		private readonly TimeSpan serviceStart;
		private readonly TimeSpan serviceStop;

		public static UpdateTimeout Default
		{
			get { return defaultTimeout; }
		}

		public UpdateTimeout(TimeSpan download, TimeSpan serviceStart, TimeSpan serviceStop)
		{
			// Zero is accepted; any negative span throws before any field is set.
			if (download < TimeSpan.Zero) throw new ArgumentOutOfRangeException("download", "Download timeout must be >= 0 ms.");
			if (serviceStart < TimeSpan.Zero) throw new ArgumentOutOfRangeException("serviceStart", "ServiceStart timeout must be >= 0 ms.");
			if (serviceStop < TimeSpan.Zero) throw new ArgumentOutOfRangeException("serviceStop", "ServiceStop timeout must be >= 0 ms.");

			this.download = download;
			this.serviceStart = serviceStart;
			this.serviceStop = serviceStop;
		}

		public TimeSpan Download
		{
			get { return download; }
		}

		public TimeSpan ServiceStart
		{
			get { return serviceStart; }
		}

		public TimeSpan ServiceStop
		{
			get { return serviceStop; }
		}

		/// <summary>
		/// Assumes a non-null argument; the public Equals filters out null and other types first.
		/// </summary>
		private bool Equals(UpdateTimeout other)
		{
			return (
				download.Equals(other.download) &&
				serviceStart.Equals(other.serviceStart) &&
				serviceStop.Equals(other.serviceStop)
			);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			UpdateTimeout timeout = obj as UpdateTimeout;
			return timeout != null && Equals(timeout);
		}

		public override int GetHashCode()
		{
			// Combines the values with the multiplier 397 in an unchecked context, so overflow
			// wraps instead of throwing; equal spans always give equal results.
			unchecked
			{
				int result = download.GetHashCode();
				result = (result * 397) ^ serviceStart.GetHashCode();
				result = (result * 397) ^ serviceStop.GetHashCode();
				return result;
			}
		}
	}
}
