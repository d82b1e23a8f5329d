/*
 * Combines a time-based evaluator and a level-based evaluator so that buffered events are flushed
 * when either one fires.
 */
using System;
using System.Collections.Generic;
using log4net.Core;

namespace Ralnovex.Log4Net.HttpLogAppender.TriggerClasses
{
    // composite evaluators for buffering messages until a limit or higher logging is required
    internal class CompositeTriggeringEventEvaluator : ITriggeringEventEvaluator
    {
        private readonly IList<ITriggeringEventEvaluator> triggeringEvents;
        public CompositeTriggeringEventEvaluator(TimeSpan waitInterval, Level forceTrigger)
        {
            // The interval is truncated to whole seconds, for example 90.9 s becomes 90 and 0.5 s
            // becomes 0.
            this.triggeringEvents = new List<ITriggeringEventEvaluator>
            {
                new TimeEvaluator((int)waitInterval.TotalSeconds),
                new LevelEvaluator(forceTrigger),
            };
        }

        public bool IsTriggeringEvent(LoggingEvent loggingEvent)
        {
            // Checks the time evaluator first and stops at the first evaluator that reports a
            // trigger.
            foreach (var trigger in this.triggeringEvents)
            {
                if (trigger.IsTriggeringEvent(loggingEvent))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
