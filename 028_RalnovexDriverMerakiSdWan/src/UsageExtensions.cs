/*
 * Field-by-field arithmetic on usage values, returning a new object and leaving both inputs
 * unchanged.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public static class UsageExtensions
    {
        /// <summary>
        /// Example: received 100 plus 50 gives 150, and sent and total add the same way.
        /// </summary>
        public static UsageInKB Add(this UsageInKB a, UsageInKB b)
        {
            return new UsageInKB
            {
                Received = a.Received + b.Received,
                Sent = a.Sent + b.Sent,
                Total = a.Total + b.Total
            };
        }

        /// <summary>
        /// Example: received 1500 minus 1000 gives 500; totals are subtracted independently rather
        /// than recomputed from the other two fields.
        /// </summary>
        public static UsageInKB Subtract(this UsageInKB a, UsageInKB b)
        {
            return new UsageInKB
            {
                Received = a.Received - b.Received,
                Sent = a.Sent - b.Sent,
                Total = a.Total - b.Total
            };
        }
    }
}
