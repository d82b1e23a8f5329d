/*
 * Switch contract exposing a collection of ports.
 */
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network
{
    public interface ISwitch
    {
        PortCollection Ports { get; }
    }
}
