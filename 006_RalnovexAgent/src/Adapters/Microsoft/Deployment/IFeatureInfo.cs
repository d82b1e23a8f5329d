/*
 * Read-only view of a feature, exposing just its description text; ISession yields these.
 */
namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public interface IFeatureInfo {
        string Description { get; }
    }
}
