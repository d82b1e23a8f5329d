/*
 * Wraps an opened installer session it owns. Features builds a new list of feature adapters on
 * each read, and disposing the adapter disposes the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public sealed class SessionAdapter : ISession {
        private readonly Session session;

        public SessionAdapter(Session session) {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
        }

        public IEnumerable<IFeatureInfo> Features => session.Features.Select(feature => (IFeatureInfo)new FeatureInfoAdapter(feature)).ToList();

        public string GetProductProperty(string property) {
            return session.GetProductProperty(property);
        }

        public void Dispose() {
            session.Dispose();
        }
    }
}
