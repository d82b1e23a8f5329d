/*
 * Generic factory contract producing a TObject from a TContext, with covariant output and
 * contravariant input.
 */
namespace Ralnovex.Agent.Framework {
    public interface IFactory<out TObject, in TContext> {
        TObject Create(TContext context);
    }
}
