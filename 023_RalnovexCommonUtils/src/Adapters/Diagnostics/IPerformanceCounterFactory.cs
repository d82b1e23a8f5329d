namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    public interface IPerformanceCounterFactory
    {
        IPerformanceCounter Create(string categoryName, string counterName);

        IPerformanceCounter Create(string categoryName, string counterName, bool readOnly);

        IPerformanceCounter Create(string categoryName, string counterName, string instanceName);

        IPerformanceCounter Create(string categoryName, string counterName, string instanceName, bool readOnly);

        void TryRemoveInstances(string categoryName);

        bool CounterExists(string counterName, string categoryName);
    }
}
