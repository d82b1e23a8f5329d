/*
 * Envelope decorator that writes an envelope's header fields to a log4net logger at debug level
 * after the base decoration; it never changes the envelope. The public constructor uses this
 * class's static logger, and the internal one accepts any ILog.
 */
using System;
using System.Reflection;
using Ralnovex.Agent.Messaging;
using log4net;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class MessageLogDecorator : Decorator<IMessageEnvelope>
    {
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        readonly ILog logger;

        public MessageLogDecorator()
            : this(log)
        {
        }

        internal MessageLogDecorator(ILog logger)
        {
            this.logger = logger ?? throw new ArgumentNullException("logger");
        }

        public override void Decorate(IMessageEnvelope obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            base.Decorate(obj);

            // When debug logging is off, this check skips every header read and every format call.
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("ID: {0}", obj.Header.Identifier);
                // The correlation id appears only when set, which Dispatcher.SendAsync does for
                // requests. TTL likewise appears only when non-null.
                if (!string.IsNullOrEmpty(obj.Header.CorrelationIdentifier))
                {
                    logger.DebugFormat("Correlation ID: {0}", obj.Header.CorrelationIdentifier);
                }
                logger.DebugFormat("CreationDate {0}", obj.Header.CreationDate);
                logger.DebugFormat("Source: {0}", obj.Header.Source);
                logger.DebugFormat("Destination: {0}", obj.Header.Destination);
                if (obj.Header.TimeToLive != null)
                {
                    logger.DebugFormat("TTL: {0}", obj.Header.TimeToLive);
                }
            }
        }
    }
}
