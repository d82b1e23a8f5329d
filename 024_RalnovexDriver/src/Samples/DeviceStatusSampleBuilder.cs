/*
 * Builds a DeviceStatusSample in a fixed order through chained interfaces: ForWatch, then On for
 * the timestamp, then an optional health issue and a state, then Create. The defaults are
 * interface up, full quality and no health issue. The three state transitions set the interface
 * state and the quality together. Only unreachable lowers the quality.
 */
using System;

namespace Ralnovex.Driver.Samples
{
	internal sealed class DeviceStatusSampleBuilder :
		IDeviceStatusBuilderWatchId,
		IDeviceStatusBuilderDate,
		IDeviceStatusBuilderState,
		IDeviceStatusBuilderFinal
	{
		DateTime sampleDate;
		int watchId;
		InterfaceState interfaceState;
		SampleQuality quality;
		HealthIssue healthIssue;

		public DeviceStatusSampleBuilder()
		{
			interfaceState = InterfaceState.Up;
			quality = SampleQuality.Full;
			healthIssue = HealthIssue.None;
		}

		/// <summary>
		/// Both Create paths end here. Every sample is Primary, and its config change, link reset
		/// and system reset flags are false.
		/// </summary>
		DeviceStatusSample IDeviceStatusBuilderFinal.Create()
		{
			return new DeviceStatusSample
			{
				WatchId = watchId,
				SampleStatus = new SampleStatus
				{
					ConfigChange = false,
					InterfaceState = interfaceState,
					LinkReset = false,
					Priority = SamplePriority.Primary,
					Quality = quality,
					SystemReset = false
				},
				TimestampUtc = sampleDate,
				HealthIssue = healthIssue
			};
		}

		/// <summary>
		/// An operationally down device still gives a full-quality reading, unlike an unreachable
		/// one.
		/// </summary>
		IDeviceStatusBuilderFinal IDeviceStatusBuilderState.WhenOperationallyDown()
		{
			interfaceState = InterfaceState.OperationallyDown;
			quality = SampleQuality.Full;
			return this;
		}

		IDeviceStatusBuilderFinal IDeviceStatusBuilderState.WhenUnreachable()
		{
			interfaceState = InterfaceState.Unreachable;
			quality = SampleQuality.Unreachable;
			return this;
		}

		IDeviceStatusBuilderFinal IDeviceStatusBuilderState.WhenDeviceIsUp()
		{
			interfaceState = InterfaceState.Up;
			quality = SampleQuality.Full;
			return this;
		}

		IDeviceStatusBuilderState IDeviceStatusBuilderState.WithHealthIssue(HealthIssue issue)
		{
			healthIssue = issue;
			return this;
		}

		DeviceStatusSample IDeviceStatusBuilderState.Create()
		{
			return ((IDeviceStatusBuilderFinal) this).Create();
		}

		IDeviceStatusBuilderState IDeviceStatusBuilderDate.On(DateTime date)
		{
			sampleDate = date;
			return this;
		}

		/// <summary>
		/// Rejects any id below 1; for example, 0 throws ArgumentOutOfRangeException before any
		/// state is set.
		/// </summary>
		IDeviceStatusBuilderDate IDeviceStatusBuilderWatchId.ForWatch(int id)
		{
			if (id < 1)
				throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");
			watchId = id;
			return this;
		}
	}
}
