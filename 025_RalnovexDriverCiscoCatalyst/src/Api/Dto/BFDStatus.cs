/*
 * Lists the raw text values a BFD session state takes, as constants for string comparison.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    class BFDStatus
    {
        public const string Up = "up";
        public const string Down = "down";
    }
}
