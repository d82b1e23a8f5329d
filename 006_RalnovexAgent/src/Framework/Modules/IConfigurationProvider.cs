/*
 * Fetches an agent's configuration, either as a single type T or as a response computed from a
 * request.
 */
namespace Ralnovex.Agent.Framework.Modules {
    public interface IConfigurationProvider<T> where T : class {
        T GetConfiguration(AgentName agent);
    }

    public interface IConfigurationProvider<in TRequest, out TResponse> {
        TResponse GetConfiguration(AgentName agent, TRequest request);
    }
}
