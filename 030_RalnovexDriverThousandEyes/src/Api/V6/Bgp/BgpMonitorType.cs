/*
 * Lists the kinds of BGP monitor, with Unknown as the zero default.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Bgp
{
    public enum BgpMonitorType
    {
        Unknown,
        Public,
        Private
    }
}
