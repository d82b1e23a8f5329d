namespace Ralnovex.Driver.ThousandEyes
{
	using Api.V6.TestData.Web;
	using Ralnovex.Driver.Samples;

	/// <summary>
	/// The service's values in the framework's terms.
	/// </summary>
	internal static class Mapper
	{
		/// <summary>
		/// The phase of an HTTP server test that failed; the service's SSL phase is TLS.
		/// </summary>
		public static HttpServerErrorCode ToErrorCode(ErrorType errorType)
		{
			switch (errorType)
			{
			case ErrorType.None:
				return HttpServerErrorCode.None;
			case ErrorType.Dns:
				return HttpServerErrorCode.Dns;
			case ErrorType.Connect:
				return HttpServerErrorCode.Connect;
			case ErrorType.Ssl:
				return HttpServerErrorCode.Tls;
			case ErrorType.Send:
				return HttpServerErrorCode.Send;
			case ErrorType.Receive:
				return HttpServerErrorCode.Receive;
			case ErrorType.Http:
				return HttpServerErrorCode.Http;
			case ErrorType.Content:
				return HttpServerErrorCode.Content;
			default:
				return HttpServerErrorCode.Unknown;
			}
		}
	}
}
