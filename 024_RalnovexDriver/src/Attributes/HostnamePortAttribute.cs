/*
 * Validates a "host" or "host:port" value. A strict pattern allows ports of one to five digits. A
 * loose pattern accepting any digit count is used only to choose the error message. After a strict
 * match, the host must pass Uri.CheckHostName and any port must fall within 1 to 65535.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class HostnamePortAttribute : ValidationAttribute
    {
        private const string generalErrorMessage = "Hostname: This is not a valid hostname.";
        private const string portErrorMessage = "Hostname: The port must be between 1 and 65535.";

        private static readonly Regex formatHostPortRegex = new Regex(@"^(?<host>[^:]+)(:(?<port>[\d]+))*$",
            RegexOptions.Compiled);

        private static readonly Regex hostPortRegex = new Regex(@"^(?<host>[^:]+)(:(?<port>[\d]{1,5}))*$",
            RegexOptions.Compiled);

        private const string regexGroupHost = "host";
        private const string regexGroupPort = "port";

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null value fails with the general message.
            if (value == null)
                return new ValidationResult(generalErrorMessage);

            var hostPort = value.ToString();
            var match = hostPortRegex.Match(hostPort);

            if (!match.Success)
            {
                // The strict pattern failed. If the loose one matches, the port has more than five
                // digits, so "example.com:123456" gets the port message. A value like "a:b" fails
                // both patterns and gets the general message.
                if (!formatHostPortRegex.IsMatch(hostPort))
                    return new ValidationResult(generalErrorMessage);

                return new ValidationResult(portErrorMessage);
            }

            var host = match.Groups[regexGroupHost].Value;
            // The host group cannot contain ':', so an IPv6 literal such as "::1" never reaches
            // this check.
            var hostType = Uri.CheckHostName(host);
            if (hostType == UriHostNameType.Unknown || hostType == UriHostNameType.Basic)
                return new ValidationResult(generalErrorMessage);

            if (!string.IsNullOrEmpty(match.Groups[regexGroupPort].Value))
            {
                // The strict pattern limits the port to five digits, so int.Parse cannot overflow.
                // Values such as 0 or 70000 still fail the range check.
                var port = int.Parse(match.Groups[regexGroupPort].Value);
                if (port < 1 || port > 65535)
                    return new ValidationResult(portErrorMessage);
            }

            return ValidationResult.Success;
        }
    }
}
