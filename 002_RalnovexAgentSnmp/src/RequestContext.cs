using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// The binding a device is asked through, and how often and how long to ask.
    /// </summary>
    public sealed class RequestContext
    {
        public RequestContext(Binding binding, RetryPolicy retryPolicy) : this(binding, retryPolicy, null)
        {
        }

        public RequestContext(Binding binding, RetryPolicy retryPolicy, ISnmpMessage report)
        {
            Binding = binding ?? throw new ArgumentNullException(nameof(binding));
            RetryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
            Report = report;
        }

        /// <summary>
        /// For version 3, the discovery report that names the device's engine.
        /// </summary>
        public ISnmpMessage Report { get; }

        public Binding Binding { get; }

        public RetryPolicy RetryPolicy { get; }
    }

    public interface IRequestContextFactory
    {
        Task<RequestContext> CreateAsync(IList<Binding> bindings, int version, AccessMode accessMode, RetryPolicy retryPolicy, CancellationToken cancellationToken);
    }

    public sealed class RequestContextFactory : IRequestContextFactory
    {
        private readonly ISnmpProxySupport proxySupport;

        public RequestContextFactory() : this(new SnmpProxySupport())
        {
        }

        public RequestContextFactory(ISnmpProxySupport proxySupport)
        {
            this.proxySupport = proxySupport ?? throw new ArgumentNullException(nameof(proxySupport));
        }

        /// <summary>
        /// Takes the binding of that version and access mode; for version 3 it first discovers the
        /// device's engine (id, boots, time) from the report to an empty request.
        /// </summary>
        public async Task<RequestContext> CreateAsync(IList<Binding> bindings, int version, AccessMode accessMode, RetryPolicy retryPolicy, CancellationToken cancellationToken)
        {
            if (bindings == null)
                throw new ArgumentNullException(nameof(bindings));

            cancellationToken.ThrowIfCancellationRequested();
            var binding = bindings.FirstOrDefault(b => b.Version == version && b.AccessMode == accessMode)
                ?? throw new CredentialNotFoundException($"No version {version} {accessMode} credential was given.");
            if (version != 3)
                return new RequestContext(binding, retryPolicy);

            var report = await Manager.ExchangeAsync(proxySupport.CreateSynchRequest(binding), binding, retryPolicy, proxySupport, true, cancellationToken);
            return new RequestContext(binding, retryPolicy, report);
        }
    }
}
