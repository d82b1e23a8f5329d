/*
 * Request, retry and throttle settings for HTTP calls, readable from JSON and checked with
 * DataAnnotations. IsValid first checks that all three parts are present, and only then does the
 * validator call Validate, which checks each part's own range rules into one result list.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Meraki.SdWan.Policy
{
    public sealed class Policy : IValidatableObject
    {
        [JsonProperty("request")]
        [Required]
        public Request Request { get; set; }

        [JsonProperty("retry")]
        [Required]
        public Retry Retry { get; set; }

        [JsonProperty("throttle")]
        [Required]
        public Throttle Throttle { get; set; }

        /// <summary>
        /// A computed property, so every read returns a fresh instance; changing one caller's copy
        /// leaves every other caller's copy unchanged.
        /// </summary>
        public static Policy Default => new Policy
        {
            Request = new Request
            {
                Concurrency = 8,
                Timeout = System.TimeSpan.FromSeconds(90)
            },
            Retry = new Retry
            {
                Count = 7,
                Delay = System.TimeSpan.FromSeconds(2)
            },
            Throttle = new Throttle
            {
                Burst = 5,
                Period = System.TimeSpan.FromSeconds(1),
                Requests = 8
            }
        };

        public override bool Equals(object obj)
        {
            // The reference check answers self-comparison without comparing parts; a null or
            // non-Policy argument fails the pattern match and returns false.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Policy cast && Equals(cast);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A constant hash keeps equal policies hashing alike even though every property is
            // mutable, at the cost of sharing one bucket.
            return 0;
        }

        public bool IsValid()
        {
            var results = new System.Collections.Generic.List<ValidationResult>();

            // The validator runs Validate only when the Required checks pass, so the nested parts
            // are non-null by then.
            return Validator.TryValidateObject(this, new ValidationContext(this), results, validateAllProperties: true);
        }

        /// <inheritdoc />
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new System.Collections.Generic.List<ValidationResult>();

            // Called directly, this needs all three parts set, because a ValidationContext cannot
            // be built for a null instance.
            Validator.TryValidateObject(this.Request, new ValidationContext(this.Request), results, validateAllProperties: true);
            Validator.TryValidateObject(this.Retry, new ValidationContext(this.Retry), results, validateAllProperties: true);
            Validator.TryValidateObject(this.Throttle, new ValidationContext(this.Throttle), results, validateAllProperties: true);

            return results;
        }

        private bool Equals(Policy other)
        {
            // The static Equals handles a null part on either side and otherwise calls the part's
            // own value comparison.
            return Equals(Request, other.Request) && Equals(Retry, other.Retry) && Equals(Throttle, other.Throttle);
        }
    }
}
