/*
 * Holds an organization's license status, expiration date and licensed device counts. Setting
 * ExpirationDateString during deserialization also parses it into ExpirationDate, so the two stay
 * in step. ExpirationDate has a private setter and changes only this way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class LicensesOverviewDto
    {
        private string expirationDateString;

        /// <summary>
        /// Captures three non-digit characters, a day, a four-digit year and a trailing two- or
        /// three-character non-digit token. The last group has to match but is never used to build
        /// the date.
        /// </summary>
        private static readonly Regex regex = new Regex(
            @"(\D{3})\s*(\d+),\s*(\d{4})\s*(\D{2,3})",
            RegexOptions.Compiled);

        [JsonIgnore]
        public bool IsLicenseValid => string.Equals(Status, "OK", StringComparison.OrdinalIgnoreCase);
        
        [JsonProperty("status")]
        public string Status { get; set; }
        
        [JsonIgnore]
        public DateTime? ExpirationDate { get; private set; }

        [JsonProperty("expirationDate")]
        public string ExpirationDateString
        {
            get { return expirationDateString; }
            set
            {
                expirationDateString = value;
                ExpirationDate = ParseLicenseDate(value);
            }
        }

        [JsonProperty("licensedDeviceCounts")]
        public Dictionary<string, int> LicensedDeviceCounts { get; set; }

        private static DateTime? ParseLicenseDate(string date)
        {
            if (date == null)
                return null;

            var match = regex.Match(date);

            if (!match.Success)
                return null;

            // Rebuilds the text in "MMM d, yyyy" form from the first three groups and parses it
            // with the invariant culture. An unknown month abbreviation or an impossible day gives
            // null instead of throwing.
            if (!DateTime.TryParseExact(match.Groups[1].Value + " " + match.Groups[2].Value + ", " + match.Groups[3].Value, "MMM d, yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                return null;

            return result;
        }
    }
}
