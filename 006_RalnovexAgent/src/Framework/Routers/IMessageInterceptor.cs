/*
 * Inspects an envelope and returns a bool telling whether it intercepted it.
 */
namespace Ralnovex.Agent.Framework.Routers {
    public interface IMessageInterceptor {
        bool Intercept(Messaging.IMessageEnvelope message);
    }
}
