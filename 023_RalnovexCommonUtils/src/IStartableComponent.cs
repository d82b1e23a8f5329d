/*
 * Marks a component that is started by one parameterless call.
 */
namespace Ralnovex.Common.Utils
{
    public interface IStartableComponent
    {
        void Start();
    }
}
