/*
 * Builds a GET listing an ADOM's WAN profiles, passing WanProfileData as the type argument.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public sealed class WanProfilesRequest : Request
    {
        public WanProfilesRequest(string adom, string session)
            : base(ApiMethod.Get,
                   $"pm/wanprof/adom/{adom}", session, typeof(WanProfileData))
        {
        }
    }
}
