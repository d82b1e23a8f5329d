/*
 * Loads the country and time-zone mapping from an embedded text resource and answers lookups
 * between country codes, abbreviations, system time zones and cultures. Load parses each line and
 * checks it against the host's system zones and for duplicates. It fills three dictionaries kept
 * in step: "country.abbreviation" maps to a TimeZoneInfo, and a lower-case
 * "country.standardnamewithoutspaces" key maps to both the abbreviation and the entry. All bad
 * lines are reported in one exception. The constructor then builds a region-to-culture table and
 * writes a culture name into each entry. Lookups that miss fall back to the UK defaults or return
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralnovex.Common.Utils.Globalization
{
    public class TimeZoneRegistry : ITimeZoneRegistry
    {
        /// <summary>
        /// FindSystemTimeZoneById throws TimeZoneNotFoundException when the host lacks this ID,
        /// which fails type initialization of the whole class.
        /// </summary>
        public static readonly TimeZoneInfo DefaultTimeZone = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");

        public static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-GB");

        /// <summary>
        /// Not among the loaded entries, so the constructor never overwrites its Culture. It is
        /// returned whenever a lookup falls back.
        /// </summary>
        public static RalnovexTimeZone DefaultRalnovexTimeZone { get; } = new RalnovexTimeZone("gb", "gmt", "United Kingdom", "GMT Standard Time", EnGBCulture);

        public RalnovexTimeZone Default => DefaultRalnovexTimeZone;

        /// <summary>
        /// Matches lines such as "gb.gmt = United Kingdom;GMT Standard Time". The country code and
        /// abbreviation are letters only, and the display name cannot contain a semicolon. The rest
        /// of the line becomes the standard name, and GetGroup trims each group.
        /// </summary>
        private static readonly Regex lineRegex = new Regex(
            @"^\s*(?<countryCode>[a-z]+)\.(?<abbreviation>[a-z]+)\s*=(?<displayName>[^;]+);(?<standardName>.+)$",
            RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public const string EnGBCulture = "en-GB";

        public const string GmtStandardTime = "GMT Standard Time";

        /// <summary>
        /// Keyed "country.abbreviation" ignoring case, for example "gb.gmt".
        /// </summary>
        private readonly IReadOnlyDictionary<string, TimeZoneInfo> timeZones;
        private readonly IReadOnlyDictionary<string, CultureInfo> culturesByRegionCode;
        /// <summary>
        /// Keyed by MakeRegionAndTimeZoneKey, for example "gb.gmtstandardtime", and gives the
        /// abbreviation as written in the file.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> timeZoneAbbreviations;

        public IReadOnlyDictionary<string, RalnovexTimeZone> RalnovexTimeZones { get; }

        internal TimeZoneRegistry(
            IReadOnlyDictionary<string, TimeZoneInfo> timeZones,
            IReadOnlyDictionary<string, string> timeZoneAbbreviations,
            IReadOnlyDictionary<string, RalnovexTimeZone> ralnovexTimeZones)
        {
            this.timeZones = timeZones;
            this.timeZoneAbbreviations = timeZoneAbbreviations;
            RalnovexTimeZones = ralnovexTimeZones;

            // For each two-letter region, picks an English culture when the region has one and
            // otherwise the first culture listed; for GB this picks en-GB. This table must exist
            // before the loop below, because that loop reads it.
            culturesByRegionCode = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .GroupBy(culture => new RegionInfo(culture.Name).TwoLetterISORegionName, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(regionCultures => regionCultures.Key, regionCultures =>
                {
                    var cultures = regionCultures.ToLookup(c => c.TwoLetterISOLanguageName);
                    return cultures.Contains("en")
                        ? cultures["en"].First()
                        : regionCultures.First();
                }, StringComparer.OrdinalIgnoreCase);

            foreach (var ralnovexTimeZone in RalnovexTimeZones.Values)
            {
                // Overwrites any culture passed in. A country with no matching region gets en-GB.
                ralnovexTimeZone.Culture = GetCultureOrDefaultFromCountryCode(ralnovexTimeZone.CountryCode).Name;
            }
        }

        public static TimeZoneRegistry Load()
        {
            // A missing resource gives null here, which is turned into InvalidDataException.
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralnovex.Common.Utils.TimeZoneMappings.txt");

            if (stream == null)
            {
                throw new InvalidDataException("Failed to load time-zone mappings.");
            }

            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return Load(reader);
            }
        }

        private static TimeZoneRegistry Load(StreamReader reader)
        {
            var systemTimeZones = TimeZoneInfo.GetSystemTimeZones().ToDictionary(x => x.Id, StringComparer.OrdinalIgnoreCase);
            var timeZones = new Dictionary<string, TimeZoneInfo>(StringComparer.OrdinalIgnoreCase);
            var timeZoneAbbreviations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var ralnovexTimeZones = new Dictionary<string, RalnovexTimeZone>(StringComparer.OrdinalIgnoreCase);

            var errors = new OrderedDictionary();
            var lineNumber = 0;

            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    var match = lineRegex.Match(line);

                    if (!match.Success)
                    {
                        errors.Add(lineNumber, $"Malformed, could not parse.");
                        continue;
                    }

                    var countryCode = GetGroup(match, "countryCode");
                    var abbreviation = GetGroup(match, "abbreviation");
                    var standardName = GetGroup(match, "standardName");
                    var displayName = GetGroup(match, "displayName");

                    var key = $"{countryCode}.{abbreviation}";
                    var regionAndTimeZoneKey = MakeRegionAndTimeZoneKey(countryCode, standardName);

                    // Checks run in this order. A failing line records one error and is not added,
                    // so a repeat of an accepted line is the one reported.
                    if (timeZones.ContainsKey(key))
                    {
                        errors.Add(lineNumber, @"Region and abbreviation mapping already contains entry for key """ + key + @""".");
                        continue;
                    }

                    TimeZoneInfo systemTimeZone;
                    if (!systemTimeZones.TryGetValue(standardName, out systemTimeZone))
                    {
                        errors.Add(lineNumber, @"Could not find time zone '" + standardName + @"'.");
                        continue;
                    }

                    if (timeZoneAbbreviations.ContainsKey(regionAndTimeZoneKey))
                    {
                        errors.Add(lineNumber, @"Region and timezone mapping already contains entry for key """ + regionAndTimeZoneKey + @""".");
                        continue;
                    }

                    if (ralnovexTimeZones.ContainsKey(regionAndTimeZoneKey))
                    {
                        errors.Add(lineNumber, @"RalnovexTimeZones mapping already contains entry for key """ + regionAndTimeZoneKey + @""".");
                        continue;
                    }

                    // The three dictionaries are added to together, only after every check passes,
                    // so they always hold the same set of lines.
                    timeZones.Add(key, systemTimeZone);
                    timeZoneAbbreviations.Add(regionAndTimeZoneKey, abbreviation);
                    ralnovexTimeZones.Add(regionAndTimeZoneKey, new RalnovexTimeZone(countryCode, abbreviation, displayName, standardName));
                }
            }
            catch (Exception ex)
            {
                // An exception ends reading and is reported against the line number reached.
                errors.Add(lineNumber, "Error parsing time-zone mapping: " + ex.Message);
            }

            // All problems are reported at once, one per line as "Line n: message".
            if (errors.Count > 0)
            {
                var messages = errors.Cast<DictionaryEntry>().Select(i => "Line " + i.Key + ": " + i.Value);
                throw new ConfigurationErrorsException(
                    "Found " + errors.Count + " error(s) parsing Ralnovex time zone mappings:\n" + string.Join("\n", messages));
            }

            // A resource with only blank lines has no errors but no entries either, and it is
            // rejected here.
            if (timeZones.Count == 0)
            {
                throw new ConfigurationErrorsException("Found no entries in Ralnovex time zone mappings.");
            }

            return new TimeZoneRegistry(timeZones, timeZoneAbbreviations, ralnovexTimeZones);
        }

        /// <summary>
        /// Exact lookup of "country.abbreviation" ignoring case, returning null when absent. A null
        /// argument is joined as an empty string.
        /// </summary>
        public TimeZoneInfo GetTimeZone(string countryCode, string v6TimeZoneAbbr)
        {
            TimeZoneInfo timeZone;
            return timeZones.TryGetValue(countryCode + "." + v6TimeZoneAbbr, out timeZone)
                ? timeZone
                : null;
        }

        public IReadOnlyList<RalnovexTimeZone> GetAll()
        {
            return RalnovexTimeZones.Values.ToList();
        }

        /// <summary>
        /// Example: "GB" and "GMT Standard Time" build the key "gb.gmtstandardtime" and return the
        /// abbreviation stored for it. Blank input or no match returns null.
        /// </summary>
        public string GetTimeZoneAbbreviation(string countryCode, string timeZoneStandardName)
        {
            string abbreviation = null;
            if (!string.IsNullOrWhiteSpace(countryCode) && !string.IsNullOrWhiteSpace(timeZoneStandardName))
            {
                var key = MakeRegionAndTimeZoneKey(countryCode, timeZoneStandardName);
                if (timeZoneAbbreviations.ContainsKey(key))
                {
                    abbreviation = timeZoneAbbreviations[key];
                }
            }

            return abbreviation;
        }

        /// <summary>
        /// Goes from the culture and system zone to an entry key, then to the entry, and falls back
        /// to Default when either step finds nothing. GetCountryCodeAndAbbrKey needs a culture name
        /// of at least three characters.
        /// </summary>
        public RalnovexTimeZone GetRalnovexTimeZoneOrDefault(CultureInfo cultureInfo, TimeZoneInfo timeZoneInfo)
        {
            var countryCodeAndAbbr = GetCountryCodeAndAbbrKey(timeZoneInfo, cultureInfo);

            return GetRalnovexTimeZoneOrNullFromKey(countryCodeAndAbbr) ?? Default;
        }

        public RalnovexTimeZone GetRalnovexTimeZoneOrNullFromKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // A linear scan with an ordinal, case-sensitive comparison, unlike the dictionaries.
            // Load rejects repeated country and abbreviation pairs, so at most one loaded entry
            // can match.
            return RalnovexTimeZones.Values.SingleOrDefault(ralnovexTimeZone => ralnovexTimeZone.CountryCodeAbbrKey == key);
        }

        /// <summary>
        /// Takes a key such as "gb.gmt", whose first two dot-separated parts select the system
        /// zone; any later parts are ignored. Every failure path returns Default rather than null.
        /// </summary>
        public RalnovexTimeZone GetRalnovexTimeZoneDefault(string ralnovexTzAbbreviation)
        {
            if (!string.IsNullOrWhiteSpace(ralnovexTzAbbreviation))
            {
                var registryKeyParts = ralnovexTzAbbreviation.Split('.');
                if (registryKeyParts.Length > 1)
                {
                    var timeZoneInfo = GetTimeZone(registryKeyParts[0], registryKeyParts[1]);
                    if (timeZoneInfo != null)
                    {
                        // Rebuilds the region and time-zone key from the zone ID so the lookup
                        // reaches the entry in RalnovexTimeZones.
                        var lookupName = MakeRegionAndTimeZoneKey(registryKeyParts[0], timeZoneInfo.Id);
                        if (!RalnovexTimeZones.ContainsKey(lookupName))
                        {
                            return Default;
                        }
                        return RalnovexTimeZones[lookupName];
                    }
                }
            }

            return Default;
        }

        public bool TryGetCulture(string countryCode, out CultureInfo culture)
        {
            if (countryCode != null && culturesByRegionCode.TryGetValue(countryCode, out culture))
            {
                return true;
            }

            culture = null;
            return false;
        }

        public CultureInfo GetCultureOrDefaultFromCountryCode(string countryCode)
        {
            CultureInfo culture;

            // Only the first two characters are used, so "gbr" looks up "gb". A null or
            // one-character code makes Substring throw.
            if (!TryGetCulture(countryCode.Substring(0, 2), out culture))
            {
                culture = DefaultCulture;
            }

            return culture;
        }

        public TimeZoneInfo GetTimeZoneOrDefault(string countryCode, string v6TimeZoneAbbr)
        {
            return GetTimeZone(countryCode, v6TimeZoneAbbr) ?? DefaultTimeZone;
        }

        private static string GetGroup(Match match, string key)
        {
            return match.Groups[key].Value.Trim();
        }

        private static string MakeRegionAndTimeZoneKey(string region, string timeZoneName)
        {
            // Only spaces are removed before lower-casing, so "gb" and "GMT Standard Time" give
            // "gb.gmtstandardtime".
            return $"{region}.{timeZoneName.Replace(" ", string.Empty)}".ToLowerInvariant();
        }

        /// <summary>
        /// Splits at fixed positions, assuming a two-character code followed by a separator, so
        /// "gb.gmt" gives ("gb", "gmt"). Blank input gives two empty strings. Other input shorter
        /// than three characters makes Substring throw.
        /// </summary>
        public static (string countryCode, string abbreviation) GetCountryCodeAndAbb(string registryKey)
        {
            if (string.IsNullOrWhiteSpace(registryKey))
            {
                return ("", "");
            }
                        
            return (registryKey.Substring(0, 2), registryKey.Substring(3));
        }

        public TimeZoneInfo GetTimeZoneOrDefaultFromKey(string registryKey)
        {
            (var countryAbr, var timeZoneAbr) = TimeZoneRegistry.GetCountryCodeAndAbb(registryKey);

            // A blank key yields an empty pair, which looks up "." and so falls back to
            // DefaultTimeZone.
            return GetTimeZoneOrDefault(countryAbr, timeZoneAbr);
        }

        public string GetCountryCodeAndAbbrKey(TimeZoneInfo timeZoneInfo, CultureInfo cultureInfo)
        {
            // Takes the last three characters, for example "-GB" from "en-GB". Returns null
            // unless exactly one entry matches both the culture's region and the zone ID.
            var cultureCountryCode = cultureInfo.Name.Substring(cultureInfo.Name.Length - 3);
            var timeZoneId = timeZoneInfo.Id;

            // Take(2) stops the scan once a second match shows the result is ambiguous.
            // StandardName is compared ordinally with the zone ID, so its case in the file must
            // match the system ID.
            var matches = RalnovexTimeZones.Where(ralnovexTimeZone =>
                ralnovexTimeZone.Value.Culture.Substring(ralnovexTimeZone.Value.Culture.Length - 3) == cultureCountryCode &&
                ralnovexTimeZone.Value.StandardName == timeZoneId).Take(2).ToList();

            return matches.Count == 1 ? matches[0].Value.CountryCodeAbbrKey : null;
        }
    }
}
