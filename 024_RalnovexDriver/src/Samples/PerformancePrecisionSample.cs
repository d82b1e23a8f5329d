/*
 * A performance sample fixed to the PerformancePrecision watch type that adds no fields, so its
 * equality is the base comparison once the other object is confirmed to be this type.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public sealed class PerformancePrecisionSample : PerformanceSample
    {
        public PerformancePrecisionSample() : base(WatchType.PerformancePrecision)
        {
        }

        private bool Equals(PerformancePrecisionSample other)
        {
            return base.Equals(other);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var that = obj as PerformancePrecisionSample;

            return ((that != null) && Equals(that));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
