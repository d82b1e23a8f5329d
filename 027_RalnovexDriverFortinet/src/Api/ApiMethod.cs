/*
 * Maps API methods to lowercase wire names via EnumMember attributes.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.Fortinet.Api
{
    public enum ApiMethod
    {
        [EnumMember(Value = "get")]
        Get,
        [EnumMember(Value = "exec")]
        Exec
    }
}
