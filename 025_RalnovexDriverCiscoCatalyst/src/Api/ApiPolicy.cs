/*
 * Holds one required Rate, read from the JSON property "rate". Validation runs the data-annotation
 * rules declared on that Rate, and two policies are equal when their Rate values are equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
	public sealed class ApiPolicy : IValidatableObject
	{
		[JsonConstructor]
		public ApiPolicy()
		{
		}

		internal ApiPolicy(Rate rate)
		{
			Rate = rate ?? throw new ArgumentNullException(nameof(rate));
		}
		
		[JsonProperty("rate")]
		[Required]
		public Rate Rate { get; set; }
		

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			// With validateAllProperties set, every attribute on Rate's properties is checked, not
			// only [Required], and an empty list means Rate passed.
			var results = new List<ValidationResult>();

			Validator.TryValidateObject(
				Rate,
				new System.ComponentModel.DataAnnotations.ValidationContext(Rate),
				results,
				validateAllProperties: true);

			return results;
		}

		private bool Equals(ApiPolicy other)
		{
			return Equals(Rate, other.Rate);
		}
		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is ApiPolicy other && Equals(other);
		}

		public override int GetHashCode()
		{
			return 0;
		}
	}
}
