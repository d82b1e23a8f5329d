/*
 * Rewrites whitespace in a string according to WhiteSpaceFixOptions flags.
 */
namespace Ralnovex.Common.Utils
{
    public interface IWhiteSpaceHelper
    {
        string Fix(string source, WhiteSpaceFixOptions options);
    }
}
