/*
 * A FrameworkException for a package version that cannot be installed; the two-version constructor
 * turns the versions into a readable message. Because it is a FrameworkException,
 * UpdateModule.UpdateAsync catches it and reports only its message.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using Ralnovex.Agent.Framework;

namespace Ralnovex.Agent.Modules.Update
{
	[Serializable()]
	public class UpdateVersionException : FrameworkException
	{
		public UpdateVersionException()
		{
		}

		public UpdateVersionException(Version packageVersion, Version currentVersion)
			: this (CreateMessage(packageVersion, currentVersion))
		{
		}

		public UpdateVersionException(string message)
			: base(message)
		{
		}

		public UpdateVersionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected UpdateVersionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Checks run in order. A missing package version gives the generic text, and a missing
		/// current version names the package version. 1.2 against 1.3 is reported as older, and 1.3
		/// against 1.3 as already installed. A newer package, such as 2.0 against 1.3, falls
		/// through to the generic text with its version.
		/// </summary>
		private static string CreateMessage(Version packageVersion, Version currentVersion)
		{
			if ((packageVersion == null) && (currentVersion == null))
			{
				return "The package cannot be installed because of versioning issue.";
			}
			if (packageVersion == null)
			{
				return "The package cannot be installed because of versioning issue.";
			}
			if (currentVersion == null)
			{
				return string.Format (CultureInfo.InvariantCulture, "Version {0} of the package cannot be installed because of versioning issue.", packageVersion);
			}
			if (packageVersion < currentVersion)
			{
				return string.Format (CultureInfo.InvariantCulture, "Version {0} of the package could not be installed because it is older than the existing version ({1}).", packageVersion, currentVersion);
			}
			if (packageVersion == currentVersion)
			{
				return string.Format (CultureInfo.InvariantCulture, "Version {0} of the package is already installed.", packageVersion);
			}
			return string.Format (CultureInfo.InvariantCulture, "Version {0} of the package cannot be installed because of versioning issue.", packageVersion);
		}
	}
}
