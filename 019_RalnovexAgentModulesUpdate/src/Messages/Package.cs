/*
 * Serializable pair of a download URI and the ModuleName it should install. The constructor
 * requires both, and ToString prints the module, then a space, then the URI, in invariant culture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;


namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public class Package
	{
		public Package(Uri uri, ModuleName module)
		{
			if (uri == null) throw new ArgumentNullException("uri");
			if (module == null) throw new ArgumentNullException("module");

			Uri = uri;
			Module = module;
		}

		public Uri Uri { get; internal set; }

		public ModuleName Module { get; internal set; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Module, Uri);
		}
	}
}
