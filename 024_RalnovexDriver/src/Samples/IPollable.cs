/*
 * Lets a caller read the collection of watches an object holds.
 */
namespace Ralnovex.Driver.Samples
{
    public interface IPollable
    {
        WatchCollection Watches { get; }
    }
}
