/*
 * Reads service installations filtered by service type flags, optionally only the latest versions.
 * It separately reads conflicting installations, and both calls take cancellation tokens.
 */
using System.Collections.Generic;
using System.Threading;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IServiceInstallationRepository {
        IEnumerable<ServiceInstallation> Read(bool latestVersion, AgentServiceTypes serviceType, CancellationToken cancellationToken);
        IEnumerable<ServiceInstallation> ReadConflicts(AgentServiceTypes serviceType, CancellationToken cancellationToken);
    }
}
