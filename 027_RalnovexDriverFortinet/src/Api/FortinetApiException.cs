/*
 * Carries the server's numeric error code, converted to ErrorCode, alongside the message.
 * FortinetApi's HandleResponse raises it with the first error of a response.
 */
using System;
using Ralnovex.Driver.Fortinet.Api.Dto;
using log4net;

namespace Ralnovex.Driver.Fortinet.Api
{
    [Serializable]
    public class FortinetApiException : Exception {
        public FortinetApiException() {
        }

        public FortinetApiException(string message, int code) : this(message, code, null) {
        }

        public FortinetApiException(string message, int code, Exception inner) : base(message, inner) {
            Code = (ErrorCode) code;
        }

        public ErrorCode Code { get; private set; }
    }
}
