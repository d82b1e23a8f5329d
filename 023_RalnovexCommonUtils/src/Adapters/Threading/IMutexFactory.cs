namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public interface IMutexFactory
    {
        IMutex Create(bool initiallyOwned, string name);
    }
}
