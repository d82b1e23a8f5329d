/*
 * Configures the simplex service for ITechTestModule, with UseMaxMessageSizes set to true by the
 * constructor.
 */
using Ralnovex.Common.ServiceModel;
using Ralnovex.Common.ServiceModel.Simplex;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    public class TechTestConfiguration : SimplexServiceConfiguration<ITechTestModule>
    {
        public TechTestConfiguration()
        {
            UseMaxMessageSizes = true;
        }
    }
}
