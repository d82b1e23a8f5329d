using System;
using System.Configuration;
using System.Reflection;
using Ralnovex.Common.Utils.Adapters.Configuration;
using log4net;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// QueueConfiguration is a configuration section that defines how
    /// queue errors and poison messages are retried.
    /// </summary>
    [DefaultSectionName("QueueConfiguration")]
    public sealed class QueueConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Logger for the queue configuration.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Define infinite runtime attempts
        /// </summary>
        public const int InfiniteAttempts = -1;

        /// <summary>
        /// One minute interval, used as the default.
        /// </summary>
        private const string IntervalOneMinute = "00:01:00";

        /// <summary>
        /// One second interval, the smallest allowed value.
        /// </summary>
        private const string IntervalOneSecond = "00:00:01";

        /// <summary>
        /// One year interval, the largest allowed value.
        /// </summary>
        private const string IntervalOneYear = "365.05:49:12";

        /// <summary>
        /// Defines the amount of time to wait until a poison message is retried again.
        /// </summary>
        private const string KeyPoisonMessageInterval = "PoisonMessageInterval";

        /// <summary>
        /// Defines the amount of times to attempt to retry a poison message after the
        /// interval has been met.
        /// </summary>
        private const string KeyPoisonMessageAttempts = "PoisonMessageAttempts";

        /// <summary>
        /// Define the amount of time to retry a failure.
        /// </summary>
        private const string KeyQueueErrorInterval = "QueueErrorInterval";

        /// <summary>
        /// The poison message interval determines how long to back off before retrying a poison message.
        /// </summary>
        [ConfigurationProperty(KeyPoisonMessageInterval,
            IsRequired = false,
            DefaultValue = IntervalOneMinute)]
        [TimeSpanValidator(
            MinValueString = IntervalOneSecond,
            MaxValueString = IntervalOneYear)]
        public TimeSpan PoisonMessageInterval
        {
            // The cast holds because the property converts the config text to a TimeSpan. Values
            // outside one second to the upper bound fail validation, so callers never see a zero
            // or negative wait.
            get { return (TimeSpan)this[KeyPoisonMessageInterval]; }
            set { this[KeyPoisonMessageInterval] = value; }
        }

        /// <summary>
        /// The poison message interval retry attempts determines how many times
        /// to attempt retrying a poison message after a fatal exception.
        /// </summary>
        [ConfigurationProperty(KeyPoisonMessageAttempts,
            IsRequired = false,
            DefaultValue = 3)]
        [IntegerValidator(
            MinValue = InfiniteAttempts,
            MaxValue = Int32.MaxValue,
            ExcludeRange = false)]
        public int PoisonMessageAttempts
        {
            // -1 (InfiniteAttempts) is the only accepted negative and means retry without limit;
            // anything below it fails validation. When absent from config this reads 3.
            get { return (int)this[KeyPoisonMessageAttempts]; }
            set { this[KeyPoisonMessageAttempts] = value; }
        }

        /// <summary>
        /// Interval is the amount of time to define until the contract to receive the work
        /// will transition to the faulted state.
        /// </summary>
        [ConfigurationProperty(KeyQueueErrorInterval,
            IsRequired = false,
            DefaultValue = IntervalOneMinute)]
        [TimeSpanValidator(
            MinValueString = IntervalOneSecond,
            MaxValueString = IntervalOneYear)]
        public TimeSpan QueueErrorInterval
        {
            get { return (TimeSpan)this[KeyQueueErrorInterval]; }
            set { this[KeyQueueErrorInterval] = value; }
        }

        /// <summary>
        /// Post Deserialization Configuration for logging.
        /// </summary>
        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            // Logging runs after the base has filled the values, so defaults for keys missing from
            // config are reported too.
            LogConfiguration(this);
        }

        /// <summary>
        /// The section is never read-only.
        /// </summary>
        public override bool IsReadOnly()
        {
            // Returning false keeps the setters usable on a section obtained from the runtime
            // config, which the base would otherwise reject as read-only.
            return false;
        }

        /// <summary>
        /// Dump the configuration settings to debugging.
        /// </summary>
        private static void LogConfiguration(
            QueueConfigurationSection section)
        {
            // Checked once so the property loop and indexer reads are skipped when Info logging is
            // off.
            if (log.IsInfoEnabled)
            {
                log.Info("QueueConfiguration: ");

                foreach (ConfigurationProperty property in section.Properties)
                {
                    // Every declared property is written, including ones left at their default.
                    log.InfoFormat("{0}: {1}",
                        property.Name,
                        section[property.Name]);
                }
            }
        }
    }
}
