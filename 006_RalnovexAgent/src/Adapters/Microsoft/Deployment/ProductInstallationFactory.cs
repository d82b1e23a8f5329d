/*
 * Creates product adapters, either for one product code or for every product installed in the
 * machine context. GetProducts copies the installer query into a list so it runs once.
 */
using System.Collections.Generic;
using System.Linq;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    /// <summary>
    /// The products Windows Installer has installed for the machine.
    /// </summary>
    public sealed class ProductInstallationFactory : IProductInstallationFactory {
        public IProductInstallation Create(string productCode) {
            return new ProductInstallationAdapter(new ProductInstallation(productCode));
        }

        public IEnumerable<IProductInstallation> GetProducts() {
            // A null product code asks for all products; UserContexts.Machine limits them to
            // per-machine installs.
            return ProductInstallation.GetProducts(null, null, UserContexts.Machine)
                .Select(product => (IProductInstallation)new ProductInstallationAdapter(product)).ToList();
        }
    }
}
