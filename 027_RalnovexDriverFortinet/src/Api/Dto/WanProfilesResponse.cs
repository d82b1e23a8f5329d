/*
 * Typed response whose data entries are WanProfileData items.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public sealed class WanProfilesResponse : Response<WanProfileData>
    {
        public WanProfilesResponse()
        {
        }
    }
}
