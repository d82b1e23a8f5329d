/*
 * A link to a related resource, given as a relation name and a target reference.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public sealed class ApiLink
    {
        public string Rel { get; set; }

        public string Href { get; set; }
    }
}
