/*
 * Response DTOs expose their collected statuses as a read-only error list.
 */
using System.Collections.Generic;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public interface IResponseDto
    {
        IReadOnlyList<ResponseStatus> GetErrors();
    }
}
