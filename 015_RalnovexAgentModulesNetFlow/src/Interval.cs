/*
 * A time window aligned to multiples of its span, used as the schedule tick. The span constructor
 * ends the window at the next span boundary strictly after now. Next moves one span forward.
 * WaitAsync delays until the window's end. Boundary checks such as IsEndOfDay and IsEndOfMinutes
 * look at the end time.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.NetFlow
{
   [DebuggerDisplay("{" + nameof(Start) + "} -> {" + nameof(End) + "}")]
   public sealed class Interval
   {
      private static readonly Task completedTask = Task.FromResult(false);
      private readonly DateTimeFactory dateTimeFactory;

      public Interval(TimeSpan span)
         : this(span, DateTimeFactory.Instance)
      {
      }

      public Interval(DateTime start, DateTime end)
         : this(start, end, DateTimeFactory.Instance)
      {
      }

      /// <summary>
      /// Because the end is always after now, the current window is still running when it is built;
      /// at 12:03:20 with one minute it is 12:03:00 to 12:04:00.
      /// </summary>
      internal Interval(TimeSpan span, DateTimeFactory dateTimeFactory)
      {
         if (span <= TimeSpan.Zero)
         {
            throw new ArgumentOutOfRangeException(nameof(span), "The interval period must be a positive timespan.");
         }
         if (dateTimeFactory == null)
         {
            throw new ArgumentNullException(nameof(dateTimeFactory));
         }

         this.dateTimeFactory = dateTimeFactory;
         this.End = Interval.GetIntervalEnd(this.dateTimeFactory.UtcNow, span);
         this.Start = this.End - span;
         this.Day = this.Start.Date;
         // Start truncated to the whole hour.
         this.Hour = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, this.Start.Hour, 0, 0, DateTimeKind.Utc);
         this.Span = this.End - this.Start;
      }

      public Interval(DateTime start, DateTime end, DateTimeFactory dateTimeFactory)
      {
         if (start >= end)
         {
            throw new ArgumentOutOfRangeException(nameof(end), "The end date must be greater than the start date.");
         }

         if (dateTimeFactory == null)
         {
            throw new ArgumentNullException(nameof(dateTimeFactory));
         }

         this.dateTimeFactory = dateTimeFactory;
         this.Start = start;
         this.End = end;
         this.Day = this.Start.Date;
         this.Hour = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, this.Start.Hour, 0, 0, DateTimeKind.Utc);
         this.Span = this.End - this.Start;
      }

      public DateTime Hour { get; }
      public DateTime Day { get; }
      public DateTime End { get; }
      public TimeSpan Span { get; }
      public DateTime Start { get; }

      /// <summary>
      /// True only when the end falls exactly on midnight.
      /// </summary>
      public bool IsEndOfDay => this.End.TimeOfDay == TimeSpan.Zero;

      public bool IsEndOfHour => this.End.Minute == 0
                                 && this.End.Second == 0
                                 && this.End.Millisecond == 0;

      public bool IsEndOfMinutes(int minuteInterval)
      {
         if (minuteInterval < 1)
         {
            throw new ArgumentOutOfRangeException(nameof(minuteInterval), minuteInterval, "'minuteInterval' must be greater > 0");
         }

         // Example: with 10, an end of 12:20 passes and 12:21 does not; seconds are ignored.
         return this.End.Minute % minuteInterval == 0;
      }

      /// <summary>
      /// End is already on a boundary, so the next window is exactly one span later, e.g. 12:04 to
      /// 12:05.
      /// </summary>
      public Interval Next()
      {
         DateTime end = Interval.GetIntervalEnd(this.End, this.Span);
         return new Interval(this.End, end);
      }

      /// <summary>
      /// A window whose end has passed completes at once, so a late loop catches up without
      /// waiting. Otherwise the delay is cancellable and then faults with TaskCanceledException.
      /// </summary>
      public Task WaitAsync(CancellationToken cancellationToken)
      {
         DateTime now = this.dateTimeFactory.UtcNow;

         if (now >= this.End)
         {
            return Interval.completedTask;
         }

         TimeSpan delay = this.End - now;
         return Task.Delay(delay, cancellationToken);
      }

      private static DateTime GetIntervalEnd(DateTime time, TimeSpan span)
      {
         // Ticks left until the next multiple of span. Example: span 60 s at 12:03:20 gives (60 −
         // 20) % 60 = 40 s.
         long diff = (span.Ticks - (time.Ticks % span.Ticks)) % span.Ticks;
         // A time already on a boundary would give zero, so a full span is used and the end is
         // never equal to the time.
         if (diff == 0)
         {
            diff = span.Ticks;
         }

         return new DateTime(time.Ticks + diff);
      }
   }
}
