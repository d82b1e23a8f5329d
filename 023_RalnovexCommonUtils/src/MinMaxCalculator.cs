using System;

namespace Ralnovex.Common.Utils
{

    /// <summary>
    /// Utility to track min max values for a series of input values.
    /// </summary>
    public class MinMaxCalculator<T> where T : IComparable<T>
    {
        /// <summary>
        /// Current max value.
        /// </summary>
        public T MaxValue { get; private set; }

        /// <summary>
        /// Current min value.
        /// </summary>
        public T MinValue { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MinMaxCalculator()
        {
            this.ResetValues();
        }

        /// <summary>
        /// Resets the tracked min and max values.
        /// </summary>
        public void ResetValues()
        {
            // Until the first AddValue, both report default(T), e.g. 0 for int, which cannot be
            // told apart from a real 0.
            this.MinValue = default(T);
            this.MaxValue = default(T);
            this.firstValueSet = false;
        }

        private bool firstValueSet;

        /// <summary>
        /// Adds another value to the min max utility.
        /// </summary>
        public void AddValue(T value)
        {
            if (!this.firstValueSet)
            {
                // The first value becomes both min and max, whatever its size.
                this.MaxValue = value;
                this.MinValue = value;
                this.firstValueSet = true;
            }
            else
            {
                // Strict comparisons keep the earlier instance when a value ties the current
                // bound.
                if (value.CompareTo(this.MaxValue) > 0)
                {
                    this.MaxValue = value;
                }

                if (value.CompareTo(this.MinValue) < 0)
                {
                    this.MinValue = value;
                }
            }
        }
    }
}
