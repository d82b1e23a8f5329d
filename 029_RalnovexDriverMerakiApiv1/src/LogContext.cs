using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Driver.Meraki.Api.v1
{
	/// <summary>
	/// Dictionary of properties to be included in log output.
	/// </summary>
	public class LogContext : Dictionary<string, object>
	{
		/// <summary>
		/// Creates a new empty LogContext.
		/// </summary>
		public LogContext()
		{ }

		/// <summary>
		/// Copy constructor for the type; creates new instance from the source object.
		/// </summary>
		/// <param name="data">Source object to copy.</param>
		public LogContext(IDictionary<string, object> data) : base(data)
		{ }

		/// <summary>
		/// Clone the LogContext.
		/// </summary>
		/// <returns>Cloned copy of data.</returns>
		public LogContext Clone()
			=> new LogContext(this);

		/// <summary>
		/// Override for ToString to reflect the properties in a typical log4net screen.
		/// </summary>
		/// <returns>String representation.</returns>
		public override string ToString()
			=> string.Join("\t", this).Replace(", ", ":");
	}
}
