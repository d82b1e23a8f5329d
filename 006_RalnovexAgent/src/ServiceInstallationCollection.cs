/*
 * A serializable, read-only view of service installations that wraps the given list rather than
 * copying it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralnovex.Agent.Framework.Modules
{
    [Serializable]
    public sealed class ServiceInstallationCollection : ReadOnlyCollection<ServiceInstallation>
    {
        public ServiceInstallationCollection(IList<ServiceInstallation> list) : base(list)
        {
        }
    }
}
