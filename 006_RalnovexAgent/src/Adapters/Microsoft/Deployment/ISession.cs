/*
 * Disposable session that exposes a product's features and reads product properties by name.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public interface ISession : IDisposable {
        IEnumerable<IFeatureInfo> Features { get; }
        string GetProductProperty(string property);
    }
}
