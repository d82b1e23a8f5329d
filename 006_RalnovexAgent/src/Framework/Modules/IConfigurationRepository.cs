/*
 * Saves and loads a configuration; TryLoad returns success as a bool and the value through out.
 */
namespace Ralnovex.Agent.Framework.Modules {
    public interface IConfigurationRepository<T> {
        void Save(T configuration);
        T Load();
        bool TryLoad(out T configuration);
    }
}
