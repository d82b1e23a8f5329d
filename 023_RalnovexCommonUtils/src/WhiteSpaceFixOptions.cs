/*
 * Flags choosing how whitespace is trimmed, squashed or normalised, and they can be combined.
 */
using System;

namespace Ralnovex.Common.Utils
{
    [Flags]
    public enum WhiteSpaceFixOptions
    {
        None = 0x0000,
        TrimWhiteSpace = 0x08,

        SquashWhiteSpaceExceptNewLine = 0x01,
        SquashNewLines = 0x02,
        /// <summary>
        /// SquashWhiteSpace is 0x01|0x02 = 0x03, so TrimAndSquashWhiteSpace works out to 0x08|0x03
        /// = 0x0B.
        /// </summary>
        SquashWhiteSpace = SquashWhiteSpaceExceptNewLine | SquashNewLines,

        FixNewLines = 0x04,

        TrimAndSquashWhiteSpace = TrimWhiteSpace | SquashWhiteSpace,
    }
}
