/*
 * Adds a MOS score to the performance sample, clamped to the range 1.0 to 5.0. Out-of-range values
 * are stored as 1.0, and null is kept as null. When JSON lacks "mos", deserialisation fills in 5
 * through DefaultValue with Populate.
 */
using System;
using System.ComponentModel;
using log4net;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Samples
{
    public sealed class PerformanceMosSample : PerformanceSample
    {
        private static readonly ILog log = LogManager.GetLogger("PerformanceMosSample");

        public const decimal MinMos = 1.0M;
        public const decimal MaxMos = 5.0M;

        [JsonIgnore] private decimal? mos;

        public PerformanceMosSample() : base(WatchType.PerformanceMos)
        {
            mos = MinMos;
        }

        [DefaultValue(5)]
        [JsonProperty(PropertyName = "mos", DefaultValueHandling = DefaultValueHandling.Populate)]
        public decimal? Mos
        {
            get { return mos; }
            // 3.7 is kept. 0.5 becomes 1.0 silently, while 6 or -2 become 1.0 and are logged. Null
            // fails both comparisons, so it is stored as null.
            set
            {
                if ((value < MinMos) || (value > MaxMos))
                {
                    if ((value < 0) || (value > MinMos))
                    {
                        log.InfoFormat("Invalid MOS Value {0} for watch ({1})", value, WatchId);
                    }
                    mos = MinMos;
                }
                else
                {
                    mos = value;
                }
            }
        }


        private bool Equals(PerformanceMosSample other)
        {
            return base.Equals(other) && mos == other.mos;
        }

        /// <summary>
        /// Two samples are equal when the base fields match and the MOS values match. Decimal
        /// equality is by value, so 4.0 equals 4.00, and null equals null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var that = obj as PerformanceMosSample;

            return ((that != null) && Equals(that));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
