/*
 * Declares a registry that maps country codes and time-zone abbreviations to TimeZoneInfo,
 * CultureInfo and RalnovexTimeZone values. It has a Default zone and a read-only dictionary of
 * RalnovexTimeZone entries keyed by string. Lookups come in plain, OrDefault and OrNull forms,
 * keyed by country and abbreviation, by registry key or by culture. GetCountryCodeAndAbbrKey goes
 * the other way and builds a string key from a zone and a culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralnovex.Common.Utils.Globalization
{
    /// <summary>
    /// Takes a start, an end, a current instant and a zone, and returns a TimeSpan.
    /// </summary>
    public delegate TimeSpan SplitDurationFilter(DateTimeOffset start, DateTimeOffset end,
        DateTimeOffset current, TimeZoneInfo timeZone);

    public interface ITimeZoneRegistry
    {
        RalnovexTimeZone Default { get; }

        IReadOnlyDictionary<string, RalnovexTimeZone> RalnovexTimeZones { get; }

        TimeZoneInfo GetTimeZone(string countryCode, string v6TimeZoneAbbr);

        TimeZoneInfo GetTimeZoneOrDefault(string countryCode, string v6TimeZoneAbbr);

        TimeZoneInfo GetTimeZoneOrDefaultFromKey(string registryKey);

        string GetCountryCodeAndAbbrKey(TimeZoneInfo timeZoneInfo, CultureInfo cultureInfo);

        RalnovexTimeZone GetRalnovexTimeZoneOrDefault(CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo);

        RalnovexTimeZone GetRalnovexTimeZoneOrNullFromKey(string key);

        RalnovexTimeZone GetRalnovexTimeZoneDefault(string ralnovexTzAbbreviation);

        /// <summary>
        /// Returns a bool and passes any culture found for the country code out through culture.
        /// </summary>
        bool TryGetCulture(string countryCode, out CultureInfo culture);

        CultureInfo GetCultureOrDefaultFromCountryCode(string countryCode);

        IReadOnlyList<RalnovexTimeZone> GetAll();

        string GetTimeZoneAbbreviation(string countryCode, string timeZoneStandardName);
    }
}
