/*
 * Numeric API result codes; zero means success, failures are negative.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public enum ErrorCode : int
    {
        Ok = 0,
        InvalidUrl = -6,
        InvalidParameter = -8,
        Authentication = -11
    }
}
