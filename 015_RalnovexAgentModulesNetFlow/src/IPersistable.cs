/*
 * Internal contract for objects that can save and reload their own state.
 */
namespace Ralnovex.Agent.Modules.NetFlow
{
    internal interface IPersistable
    {
        void Save();

        void Load();
    }
}
