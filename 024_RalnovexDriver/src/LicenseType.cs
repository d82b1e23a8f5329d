/*
 * License types, with Unknown as the zero value, plus two subscription kinds.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Ralnovex.Driver
{
    public enum LicenseType
    {
        Unknown,
        Subscription,
        CoTermSubscription
    }
}
