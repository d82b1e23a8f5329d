/*
 * Builds a CellularSample in a fixed order through chained interfaces: ForWatch, then On for the
 * timestamp, then the state setters, then Create. The defaults are full quality, interface up,
 * unknown network type, no signal measurements and tower -1. WhenDeviceGone, WhenPollingFails and
 * WhenUplinkGone share one reset that marks the interface and the quality as unreachable and
 * clears every measurement. WhenNoSignal clears the same fields but keeps quality Full.
 */
using System;

namespace Ralnovex.Driver.Samples
{
	internal sealed class CellularSampleBuilder :
		ICellularBuilderWatchId,
		ICellularBuilderState,
		ICellularBuilderDate,
		ICellularBuilderFinal
	{
		InterfaceState interfaceState;
		string network;
		NetworkType networkType;
		SampleQuality quality;
		int? rsrp;
		int? rsrq;
		int? rssi;
		DateTime sampleDate;
		int? snr;
		int towerId;
		int watchId;

		public CellularSampleBuilder()
		{
			quality = SampleQuality.Full;
			interfaceState = InterfaceState.Up;
			network = null;
			networkType = NetworkType.Unknown;
			rsrp = null;
			rsrq = null;
			rssi = null;
			snr = null;
			towerId = -1;
		}

		/// <summary>
		/// Accepts any id without checking it, including zero or negative values.
		/// </summary>
		ICellularBuilderDate ICellularBuilderWatchId.ForWatch(int id)
		{
			watchId = id;
			return this;
		}

		ICellularBuilderState ICellularBuilderDate.On(DateTime date)
		{
			sampleDate = date;
			return this;
		}

		CellularSample ICellularBuilderFinal.Create()
		{
			return Create();
		}

		CellularSample ICellularBuilderState.Create()
		{
			return Create();
		}

		ICellularBuilderFinal ICellularBuilderState.WhenDeviceGone()
		{
			return ReturnEmptySample();
		}

		/// <summary>
		/// Marks the interface unreachable but keeps quality Full, so the sample still counts as a
		/// complete reading of a signal-less state.
		/// </summary>
		public ICellularBuilderFinal WhenNoSignal()
		{
			interfaceState = InterfaceState.Unreachable;
			network = null;
			networkType = NetworkType.Unknown;
			quality = SampleQuality.Full;
			rsrp = null;
			rsrq = null;
			rssi = null;
			snr = null;
			towerId = -1;
			return this;
		}

		ICellularBuilderFinal ICellularBuilderState.WhenPollingFails()
		{
			return ReturnEmptySample();
		}

		public ICellularBuilderFinal WhenUplinkGone()
		{
			return ReturnEmptySample();
		}

		ICellularBuilderState ICellularBuilderState.WithNetwork(string name)
		{
			if (name == null)
			{
				network = null;
			}
			else
			{
				// The name is trimmed and then cut to its first 100 characters. For example, a
				// name that is 120 characters after trimming keeps only characters 1 to 100.
				network = name.Trim();

				// length restriction
				if (network.Length > 100)
					network = network.Substring(0, 100);
			}
			return this;
		}

		ICellularBuilderState ICellularBuilderState.WithNetworkType(NetworkType type)
		{
			networkType = type;
			return this;
		}

		/// <summary>
		/// Values outside -140 to -44 become -140, so both -30 and -150 are stored as -140. A null
		/// value passes through unchanged because lifted comparisons with null are false.
		/// </summary>
		ICellularBuilderState ICellularBuilderState.WithRsrp(int? value)
		{
			// restriction
			if (value < -140 || value > -44)
				value = -140;
			rsrp = value;
			return this;
		}

		/// <summary>
		/// Values outside -20 to -3 become -20; for example, -2 is stored as -20. A null value
		/// passes through unchanged.
		/// </summary>
		ICellularBuilderState ICellularBuilderState.WithRsrq(int? value)
		{
			// restriction
			if (value < -20 || value > -3)
				value = -20;
			rsrq = value;
			return this;
		}

		/// <summary>
		/// RSSI and SNR are stored without any range check.
		/// </summary>
		ICellularBuilderState ICellularBuilderState.WithRssi(int? value)
		{
			rssi = value;
			return this;
		}

		ICellularBuilderState ICellularBuilderState.WithSnr(int? value)
		{
			snr = value;
			return this;
		}

		ICellularBuilderState ICellularBuilderState.WithTowerId(int id)
		{
			towerId = id;
			return this;
		}

		/// <summary>
		/// Every sample is marked Primary with no config change and no link reset. Its status comes
		/// from the current interface state and quality.
		/// </summary>
		CellularSample Create()
		{
			return new CellularSample
			{
				SampleStatus = new SampleStatus
				{
					ConfigChange = false,
					InterfaceState = interfaceState,
					LinkReset = false,
					Priority = SamplePriority.Primary,
					Quality = quality
				},
				Network = network,
				NetworkType = networkType,
				Rsrp = rsrp,
				Rsrq = rsrq,
				Rssi = rssi,
				Snr = snr,
				TimestampUtc = sampleDate,
				TowerId = towerId,
				WatchId = watchId
			};
		}

		/// <summary>
		/// Returns the builder itself as the final stage, so Create can be called right after any
		/// of the failure transitions.
		/// </summary>
		ICellularBuilderFinal ReturnEmptySample()
		{
			interfaceState = InterfaceState.Unreachable;
			network = null;
			networkType = NetworkType.Unknown;
			quality = SampleQuality.Unreachable;
			rsrp = null;
			rsrq = null;
			rssi = null;
			snr = null;
			towerId = -1;
			return this;
		}
	}
}
