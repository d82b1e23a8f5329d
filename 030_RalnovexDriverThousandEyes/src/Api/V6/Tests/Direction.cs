/*
 * Gives a test's direction, with upper-case wire names set through EnumMember attributes.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Tests
{
    public enum Direction
    {
        /// <summary>
        /// Unknown has no EnumMember value, so it keeps its member name.
        /// </summary>
        Unknown,
        [EnumMember(Value = "TO_TARGET")]
        ToTarget,
        [EnumMember(Value = "FROM_TARGET")]
        FromTarget,
        [EnumMember(Value = "BIDIRECTIONAL")]
        Bidirectional
    }
}
