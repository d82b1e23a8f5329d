using System;
using System.Net;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Step order: watch id, then date, then the optional HTTP measurements.
    /// </summary>
    public interface IHttpServerBuilderWatchId
    {
        IHttpServerBuilderDate ForWatch(int id);
    }

    public interface IHttpServerBuilderDate
    {
        IHttpServerBuilderState On(DateTime date);
    }

    /// <summary>
    /// Unlike the other builders, there are no When outcomes here; each With call returns the same
    /// state, so Create can follow any mix of them.
    /// </summary>
    public interface IHttpServerBuilderState
    {
        /// <summary>
        /// Specify DNS time period of DNS sample.
        /// </summary>
        /// <param name="period">DNS time period.</param>
        /// <returns></returns>
        IHttpServerBuilderState WithDnsTime(TimeSpan period);

        /// <summary>
        /// Specify error code.
        /// </summary>
        /// <param name="errorCode">Error code to use for sample.</param>
        /// <returns></returns>
        IHttpServerBuilderState WithErrorCode(HttpServerErrorCode errorCode);

        /// <summary>
        /// Specify HTTP status code of response.
        /// </summary>
        /// <param name="statusCode">Sample status code.</param>
        /// <returns></returns>
        IHttpServerBuilderState WithStatusCode(HttpStatusCode statusCode);

        /// <summary>
        /// Specify total request-response time period of a sample.
        /// </summary>
        /// <param name="period">Total time period.</param>
        /// <returns></returns>
        IHttpServerBuilderState WithTotalTime(TimeSpan period);

        /// <summary>
        /// Completes the sample.
        /// </summary>
        /// <returns></returns>
        HttpServerSample Create();
    }
}
