/*
 * Marks a component task as the message broker and adds no members of its own.
 */
namespace Ralnovex.Agent.Framework.Routers {
    public interface IMessageBroker : IComponentTask {
    }
}
