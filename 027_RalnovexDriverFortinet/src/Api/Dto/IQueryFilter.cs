/*
 * Filters render themselves as a query string appended to request URLs.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public interface IQueryFilter
    {
        string ToQueryString();
    }
}
