/*
 * Holds one entry of the time-zone mapping: country code, abbreviation, display name and standard
 * name, plus a culture name that TimeZoneRegistry fills in after loading. Only Culture can change
 * after construction. Two instances are equal when all five strings match ordinally, so setting
 * Culture changes equality. CountryCodeAbbrKey joins the first two fields, so "gb" and "gmt" give
 * "gb.gmt", the form the registry looks up.
 */
using Ralnovex.Common.Utils.Attributes;

namespace Ralnovex.Common.Utils.Globalization
{
    public sealed class RalnovexTimeZone
    {
        public string CountryCode { get; private set; }

        public string Abbreviation { get; private set; }

        [Auditable]
        public string DisplayName { get; private set; }

        public string StandardName { get; private set; }

        public string Culture { get; set; }
        
        public string CountryCodeAbbrKey
        {
            get { return CountryCode + "." + Abbreviation; }
        }

        public RalnovexTimeZone(string countryCode, string abbreviation, string displayName, string standardName, string culture = "")
        {
            CountryCode = countryCode;
            Abbreviation = abbreviation;
            DisplayName = displayName;
            StandardName = standardName;
            Culture = culture;
        }
        
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || (obj is RalnovexTimeZone && Equals((RalnovexTimeZone)obj));
        }

        private bool Equals(RalnovexTimeZone other)
        {
            return CountryCode == other.CountryCode &&
                   Abbreviation == other.Abbreviation &&
                   DisplayName == other.DisplayName && 
                   StandardName == other.StandardName && 
                   Culture == other.Culture;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
