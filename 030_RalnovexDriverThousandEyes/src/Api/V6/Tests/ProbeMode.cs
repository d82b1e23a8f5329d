/*
 * Lists probe modes; Unknown is the zero default value.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public enum ProbeMode
    {
        Unknown,
        Auto,
        Sack,
        Syn
    }
}
