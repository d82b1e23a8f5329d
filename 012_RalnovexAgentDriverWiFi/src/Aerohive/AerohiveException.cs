/*
 * Carries an Aerohive REST API error as an exception, copying the error's code, messages and
 * status onto read-only properties and keeping them through runtime serialization under matching
 * key names.
 */
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto;
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive
{
    [Serializable]
    public sealed class AerohiveException : Exception
    {
        /// <summary>
        /// Constructors without a RestApiError leave the string properties null and Status zero.
        /// </summary>
        public AerohiveException()
        {
        }

        public AerohiveException(string message) : base(message)
        {
        }

        public AerohiveException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Dereferences error, so it must not be null; the API's text goes to ApiMessage, leaving
        /// Message as the caller's message.
        /// </summary>
        internal AerohiveException(RestApiError error, string message, Exception inner) : base(message, inner)
        {
            this.Code = error.Code;
            this.ApiMessage = error.Message;
            this.MoreInfo = error.MoreInfo;
            this.RawMessage = error.RawMessage;
            this.Status = error.Status;
        }

        /// <summary>
        /// Reads the five keys GetObjectData writes; renaming a key in only one place breaks
        /// deserialization.
        /// </summary>
        internal AerohiveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Code = info.GetString("Code");
            this.ApiMessage = info.GetString("ApiMessage");
            this.MoreInfo = info.GetString("MoreInfo");
            this.RawMessage = info.GetString("RawMessage");
            this.Status = info.GetInt64("Status");
        }

        public string Code
        {
            get;
            private set;
        }

        public string ApiMessage
        {
            get;
            private set;
        }

        public string MoreInfo
        {
            get;
            private set;
        }

        public string RawMessage
        {
            get;
            private set;
        }

        public long Status
        {
            get;
            private set;
        }

        /// <summary>
        /// The base call stores the standard Exception state before the five extra values.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", this.Code);
            info.AddValue("ApiMessage", this.ApiMessage);
            info.AddValue("MoreInfo", this.MoreInfo);
            info.AddValue("RawMessage", this.RawMessage);
            info.AddValue("Status", this.Status);
        }
    }
}
