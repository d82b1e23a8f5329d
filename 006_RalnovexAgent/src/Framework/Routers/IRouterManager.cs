/*
 * Disposable lookup that picks the IMessageRouter for a given message envelope.
 */
namespace Ralnovex.Agent.Framework.Routers {
    public interface IRouterManager : System.IDisposable {
        IMessageRouter GetRouter(Messaging.IMessageEnvelope message);
    }
}
