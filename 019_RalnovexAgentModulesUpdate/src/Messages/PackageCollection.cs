/*
 * Serializable mutable list of packages. The list constructor wraps the given list, and AddRange
 * appends each item in order but throws on a null sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class PackageCollection : Collection<Package>
	{
		public PackageCollection()
		{
		}

		public PackageCollection(IList<Package> list)
			: base(list)
		{
		}

		public void AddRange(IEnumerable<Package> packages)
		{
			if (packages == null) throw new ArgumentNullException("packages");

			foreach (var package in packages)
			{
				Add (package);
			}
		}
	}
}
