/*
 * Turns one argument into text according to a format string.
 */
namespace Ralnovex.Common.Utils.Formatters
{
    public interface IBitByteFortmatter
    {
        string Format(string format, object arg);
    }
}
