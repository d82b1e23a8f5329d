/*
 * Builds an HttpServerSample through a chain of interface stages. ForWatch leads to the date
 * stage, On leads to the state stage, the optional With* setters stay on the state stage, and
 * Create ends the chain. Each stage interface exposes only its next step, so a caller holding the
 * interface must set the watch ID and the date before any measurement. The private fields hold the
 * values between calls, and Create copies them into one sample.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Ralnovex.Driver.Samples
{
    internal sealed class HttpServerSampleBuilder : IHttpServerBuilderWatchId, IHttpServerBuilderDate, IHttpServerBuilderState
    {
        private TimeSpan dnsTime;

        private HttpServerErrorCode errorCode;

        private DateTime sampleDate;

        private HttpStatusCode statusCode;

        private TimeSpan totalTime;

        private int watchId;

        /// <summary>
        /// These defaults mean a chain that calls no With* setter still yields zero DNS and total
        /// times, no error code and status code 0.
        /// </summary>
        public HttpServerSampleBuilder()
        {
            dnsTime = TimeSpan.Zero;
            errorCode = HttpServerErrorCode.None;
            statusCode = 0;
            totalTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Ids below 1 are rejected, so 0 or -5 throw here. The builder comes back typed as the
        /// date stage, which leaves On as the only next step.
        /// </summary>
        IHttpServerBuilderDate IHttpServerBuilderWatchId.ForWatch(int id)
        {
            if (id < 1)
            {
                throw new ArgumentOutOfRangeException("id", id, "watch ID is invalid");
            }
            watchId = id;
            return this;
        }

        IHttpServerBuilderState IHttpServerBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        /// <summary>
        /// The status block is fixed to an up, full-quality primary sample with no resets. Only the
        /// timestamp, watch ID and the four measured values vary between samples.
        /// </summary>
        HttpServerSample IHttpServerBuilderState.Create()
        {
            return new HttpServerSample
            {
                TimestampUtc = sampleDate,
                SampleStatus = new SampleStatus
                {
                    ConfigChange = false,
                    InterfaceState = InterfaceState.Up,
                    LinkReset = false,
                    Priority = SamplePriority.Primary,
                    Quality = SampleQuality.Full,
                    SystemReset = false
                },
                WatchId = watchId,
                DnsTime = dnsTime,
                ErrorCode = errorCode,
                StatusCode = statusCode,
                TotalTime = totalTime
            };
        }

        IHttpServerBuilderState IHttpServerBuilderState.WithDnsTime(TimeSpan period)
        {
            if (period < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("period", "Must be greater than or equal to 0 seconds.");
            }
            dnsTime = period;
            return this;
        }

        IHttpServerBuilderState IHttpServerBuilderState.WithErrorCode(HttpServerErrorCode code)
        {
            // Enum.IsDefined rejects a number cast to HttpServerErrorCode that has no named
            // member, so an unlisted value fails here rather than in the sample.
            if (!Enum.IsDefined(typeof (HttpServerErrorCode), code))
            {
                throw new InvalidEnumArgumentException("code");
            }
            errorCode = code;
            return this;
        }

        IHttpServerBuilderState IHttpServerBuilderState.WithStatusCode(HttpStatusCode code)
        {
            // 0 is accepted as "no status". Any other code must lie in 100..599: 404 passes, while
            // 99 and 600 throw. There is no Enum.IsDefined check, so an unnamed code such as 599
            // is still accepted.
            switch ((int) code)
            {
                case 0:
                    statusCode = code;
                    break;
                default:
                    if (((int) code < 100) || ((int) code >= 600))
                    {
                        throw new InvalidEnumArgumentException("code");
                    }
                    statusCode = code;
                    break;
            }
            return this;
        }

        IHttpServerBuilderState IHttpServerBuilderState.WithTotalTime(TimeSpan period)
        {
            // TimeSpan.Zero is allowed and any negative span throws, the same rule that
            // WithDnsTime applies.
            if (period < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("period", "Must be greater than or equal to 0 seconds.");
            }
            totalTime = period;
            return this;
        }
    }
}
