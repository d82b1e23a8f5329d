namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	/// <summary>
	/// Specifies the status of an API response.
	/// </summary>
	public sealed class Status
	{
		/// <summary>
		/// Gets or sets the Response
		/// sent by ThousandEyes which
		/// is reported as a
		/// time-stamp.
		/// </summary>
		public long Timestamp { get; set; }
	}
}
