/*
 * Each call returns a new HostInfo, which creates its own CPU counter.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    public sealed class HostInfoFactory : IHostInfoFactory
    {
        public IHostInfo Create()
        {
            return new HostInfo();
        }
    }
}
