/*
 * Serializable result of one package update: the package, its module name and version copied at
 * construction, and an error text.
 */
using System;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class UpdateCompletedMessage
	{
		internal UpdateCompletedMessage(Package package, string error)
		{
			if (package == null) throw new ArgumentNullException("package");

			Package = package;
			Name = package.Module.Name;
			Version = package.Module.Version;
			Error = error;
		}

		public string Error { get; private set; }

		/// <summary>
		/// A null or empty error means the update succeeded.
		/// </summary>
		public bool HasError
		{
			get { return !string.IsNullOrEmpty(Error); }
		}

		public string Name { get; private set; }

		public Version Version { get; private set; }

		public Package Package { get; private set; }
	}
}
