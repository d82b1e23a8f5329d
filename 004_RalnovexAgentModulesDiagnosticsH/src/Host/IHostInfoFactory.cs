/*
 * Creates IHostInfo instances, which are disposable, so callers dispose each one.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    public interface IHostInfoFactory
    {
        IHostInfo Create();
    }
}
