/*
 * Yields IProductInstallation views, either one by product code or a sequence of products.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public interface IProductInstallationFactory {
        IProductInstallation Create(string productCode);
        IEnumerable<IProductInstallation> GetProducts();
    }
}
