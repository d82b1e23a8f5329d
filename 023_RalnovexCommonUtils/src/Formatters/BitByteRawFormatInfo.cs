namespace Ralnovex.Common.Utils.Formatters
{
    /// <summary>Outputs a byte count, raw, unformatted.</summary>
    public class BitByteRawFormatInfo : IBitByteFortmatter
    {
        /// <inheritdoc />
        public string Format(string format, object arg)
        {
            // The format is ignored. Numeric values use the current culture's ToString, and arg
            // must not be null.
            return arg.ToString();
        }
    }
}
