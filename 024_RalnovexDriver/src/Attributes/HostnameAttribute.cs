/*
 * Validates a property value as a host name by classifying its string form with Uri.CheckHostName.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class HostnameAttribute : ValidationAttribute
    {
        public string GetErrorMessage() =>
            $"Hostname: This is not a valid hostname.";

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var host = value?.ToString();
            // A null value gives a null string, which CheckHostName reports as Unknown. Unknown
            // and Basic both fail the check.
            var hostType = Uri.CheckHostName(host);
            return hostType == UriHostNameType.Unknown || hostType == UriHostNameType.Basic
                ? new ValidationResult(GetErrorMessage())
                : ValidationResult.Success;
        }
    }
}
