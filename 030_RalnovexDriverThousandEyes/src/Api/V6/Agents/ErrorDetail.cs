/*
 * A code and description pair listed in an enterprise agent's ErrorDetails.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class ErrorDetail
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
