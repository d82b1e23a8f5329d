/*
 * Creates new ITcpClient instances, so callers obtain clients without constructing them directly.
 */
namespace Ralnovex.Agent.Adapters.Net {
    public interface ITcpClientFactory {
        ITcpClient Create();
    }
}
