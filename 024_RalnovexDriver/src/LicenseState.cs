/*
 * License states, with Unknown as the zero value, plus Active and Expired.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver
{
    public enum LicenseState
    {
        Unknown,
        Active,
        Expired
    }
}
