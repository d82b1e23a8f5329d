/*
 * Controller contract adding child grouping and a discovery trigger to IPollPeriod's interval.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver
{
    public interface IController : IPollPeriod
    {
        DeviceGrouping ChildGrouping { get; }

        void Discover();
    }
}
