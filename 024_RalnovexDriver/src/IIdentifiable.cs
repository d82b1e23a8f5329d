/*
 * Identity contract with a read-only Id and a settable Name.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver
{
    public interface IIdentifiable
    {
        string Id { get; }

        string Name { get; set; }
    }
}
