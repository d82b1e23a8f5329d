/*
 * Turns installed-product entries into ServiceInstallation records. GetProducts keeps only entries
 * that have an install location, a local package, a product name and one of two accepted
 * publishers. Read then filters by product-name pattern for the agent, modules or both, and
 * returns either every match or only the highest version per name. ReadConflicts uses the full
 * list to yield every installation that is older than the newest one with the same name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Ralnovex.Agent.Adapters.Microsoft.Deployment;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class ServiceInstallationRepository : IServiceInstallationRepository
    {
        /// <summary>
        /// Group 1 captures the module name. Because of \w+ it is a single word, so "Ralnovex Agent
        /// Foo Module" gives "Foo".
        /// </summary>
        public const string ModuleProductNamePattern = @"^Ralnovex Agent (\w+) Module$";
        public const string AgentProductNamePattern = @"^Ralnovex Agent Service$";
        private static readonly Regex moduleNameRegex = new Regex(ModuleProductNamePattern, RegexOptions.Compiled);
        private static readonly Regex agentNameRegex = new Regex(AgentProductNamePattern, RegexOptions.Compiled);
        private readonly IProductInstallationFactory productInstallationFactory;

        public ServiceInstallationRepository(IProductInstallationFactory productInstallationFactory)
        {
            this.productInstallationFactory = productInstallationFactory ?? throw new ArgumentNullException("productInstallationFactory");
        }

        public IEnumerable<ServiceInstallation> Read(bool latestVersion, AgentServiceTypes serviceType, CancellationToken cancellationToken)
        {
            IEnumerable<IProductInstallation> products = GetProducts();
            // A value with neither flag set throws InvalidEnumArgumentException. That happens
            // right away, because Read is not an iterator.
            if (serviceType.HasFlag(AgentServiceTypes.Agent) && serviceType.HasFlag(AgentServiceTypes.Module))
            {
                products = products.Where(p => agentNameRegex.IsMatch(p.ProductName) || moduleNameRegex.IsMatch(p.ProductName));
            }
            else if (serviceType.HasFlag(AgentServiceTypes.Agent))
            {
                products = products.Where(p => agentNameRegex.IsMatch(p.ProductName));
            }
            else if (serviceType.HasFlag(AgentServiceTypes.Module))
            {
                products = products.Where(p => moduleNameRegex.IsMatch(p.ProductName));
            }
            else
            {
                throw new InvalidEnumArgumentException("serviceType", (int)serviceType, typeof(AgentServiceTypes));
            }

            if (latestVersion)
            {
                return GetLatestVersions(products, cancellationToken);
            }

            // ToList materializes the results now, so the product query runs only once.
            return products.Select(CreateServiceInstallation).ToList();
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including Read and its exceptions, until the
        /// result is enumerated.
        /// </summary>
        public IEnumerable<ServiceInstallation> ReadConflicts(AgentServiceTypes serviceType, CancellationToken cancellationToken)
        {
            IEnumerable<ServiceInstallation> installations = Read(false, serviceType, cancellationToken);
            // Groups by name, sorts each group by ascending Version, and keeps only names that are
            // installed more than once. For Foo at 1.0, 1.1 and 2.0, the loop yields 1.0 and 1.1.
            var grouped = installations.GroupBy(module => module.Name)
                .ToDictionary(group => group.Key, group => group.OrderBy(installation => installation.Version).ToList()).Where(kvp => kvp.Value.Count > 1);

            foreach (KeyValuePair<string, List<ServiceInstallation>> group in grouped)
            {
                foreach (ServiceInstallation old in group.Value.Except(new[] { group.Value.Last() }))
                {
                    yield return old;
                }
            }
        }

        private IEnumerable<ServiceInstallation> GetLatestVersions(IEnumerable<IProductInstallation> products, CancellationToken cancellationToken)
        {
            var latestVersions = new Dictionary<string, ServiceInstallation>();
            foreach (IProductInstallation p in products)
            {
                ServiceInstallation installation = CreateServiceInstallation(p);
                ServiceInstallation latestVersion;
                // When two versions are equal, the first one seen is kept.
                if (latestVersions.TryGetValue(installation.Name, out latestVersion))
                {
                    if (installation.Version > latestVersion.Version)
                    {
                        latestVersions[installation.Name] = installation;
                    }
                }
                else
                {
                    latestVersions.Add(installation.Name, installation);
                }
                // Cancellation is checked once per product.
                cancellationToken.ThrowIfCancellationRequested();
            }
            return latestVersions.Values.ToList();
        }

        private ServiceInstallation CreateServiceInstallation(IProductInstallation productInstallation)
        {
            Match match = moduleNameRegex.Match(productInstallation.ProductName);
            // Anything that does not match the module pattern is named "Agent". Read's filter
            // ensures that only agent products reach this point.
            string productName = match.Success ? match.Groups[1].Value : "Agent";
            return new ServiceInstallation(productName, productInstallation.ProductVersion, productInstallation.InstallDate, productInstallation.LocalPackage, productInstallation.InstallLocation);
        }

        private IEnumerable<IProductInstallation> GetProducts()
        {
            IEnumerable<IProductInstallation> products = productInstallationFactory.GetProducts();
            // The filter is lazy. The accepted publisher names are compared case-insensitively.
            return products.Where(p => !string.IsNullOrEmpty(p.InstallLocation)
                                       && !string.IsNullOrEmpty(p.LocalPackage)
                                       && !string.IsNullOrEmpty(p.ProductName)
                                       && (p.Publisher.Equals("belvoLio", StringComparison.OrdinalIgnoreCase)
                                                || p.Publisher.Equals("Ralnovex", StringComparison.OrdinalIgnoreCase)));
        }
    }
}
