/*
 * Holds the static timing and sample-offset settings used by compression and recomputes them for a
 * signal. Refresh first refreshes HWLimit, then picks internal pulse gate offsets by generator
 * model or option. Only after that does it derive MinSeperableDistance, the gate edge offsets in
 * samples and the marker outreach, whose helpers also store the outreach in seconds. All results
 * live in public static fields, so every consumer sees the values of the latest Refresh.
 */
using System;

namespace SolleTix.Engine {

	// for compression
	// Compression parameter set
	internal class CompressionProperties
	{
		protected CompressionProperties() {}

		public static void Refresh(SignalProperties sigProp)
		{
			Refresh(sigProp, null);
		}

		public static void Refresh(SignalProperties sigProp, Agilent.SSPGU.Hardware.SignalGenerator sg)
		{
			// Runs before any HWLimit value below is read.
			HWLimit.Refresh(sigProp, sg);
			if (sg != null)
			{
				// Every branch sets all four internal offsets, so values from
				// SetInternalPulseGate_Sec do not survive a Refresh; the high-band pair is -50 ns
				// in each branch and only the low-band pair differs.
				if (sg.IsEVSGC())
				{
					InternalPulseGate_Rise_Offset_High_Sec = -50E-9;
					InternalPulseGate_Fall_Offset_High_Sec = -50E-9;
					InternalPulseGate_Rise_Offset_Low_Sec = -200E-9;
					InternalPulseGate_Fall_Offset_Low_Sec = -200E-9;
				}
				else if (HasOption(sg, "1E6"))
				{
					InternalPulseGate_Rise_Offset_High_Sec = -50E-9;
					InternalPulseGate_Fall_Offset_High_Sec = -50E-9;
					InternalPulseGate_Rise_Offset_Low_Sec = -40E-9;
					InternalPulseGate_Fall_Offset_Low_Sec = -40E-9;
				}
				else
				{
					InternalPulseGate_Rise_Offset_High_Sec = -50E-9;
					InternalPulseGate_Fall_Offset_High_Sec = -50E-9;
					InternalPulseGate_Rise_Offset_Low_Sec = -270E-9;
					InternalPulseGate_Fall_Offset_Low_Sec = -270E-9;
				}
			}
			else
			{
				InternalPulseGate_Rise_Offset_High_Sec = -50E-9;
				InternalPulseGate_Fall_Offset_High_Sec = -50E-9;
				InternalPulseGate_Rise_Offset_Low_Sec = -40E-9;
				InternalPulseGate_Fall_Offset_Low_Sec = -40E-9;
			}

			// Computed after the internal offsets are set because it reads them.
			MinSeperableDistance = GetMinSeperableDistance(sigProp);

			// Offset plus event delay, converted to samples; e.g. 50 ns with zero delay at 100 MHz
			// gives 5.
			PulseGate_Fall_EdgeOffset = ((int)(Math.Round((((PulseGate_Fall_Offset_Sec + HWLimit.EventDelay_Sec)
									* sigProp.SamplingRateHz)))));

			PulseGate_Rise_EdgeOffset = ((int)(Math.Round((((PulseGate_Rise_Offset_Sec + HWLimit.EventDelay_Sec)
									* sigProp.SamplingRateHz)))));

			// Above LowbandHz the high-band offsets are used and the fall edge gets one extra
			// sample; e.g. -50 ns at 100 MHz gives -5 for rise and -4 for fall.
			if((sigProp.FrequencyHz > LowbandHz))
			{
				InternalPulseGate_Fall_EdgeOffset = ((int)(Math.Round((InternalPulseGate_Fall_Offset_High_Sec * sigProp.SamplingRateHz))) + 1);
				InternalPulseGate_Rise_EdgeOffset = ((int)(Math.Round((InternalPulseGate_Rise_Offset_High_Sec * sigProp.SamplingRateHz))));
			}
			else
			{
				InternalPulseGate_Fall_EdgeOffset = ((int)(Math.Round((InternalPulseGate_Fall_Offset_Low_Sec * sigProp.SamplingRateHz))));
				InternalPulseGate_Rise_EdgeOffset = ((int)(Math.Round((InternalPulseGate_Rise_Offset_Low_Sec * sigProp.SamplingRateHz))));
			}
			// These calls also write MarkerOutReach_Fall_EdgeOffset_Sec and
			// MarkerOutReach_Rise_EdgeOffset_Sec, which PatternToFullPulseListConverter reads.
			MarkerOutReach_Fall_EdgeOffset_Pts = ((int)(Math.Round((GetTotalPulseMarkerOutreach_FWD_Sec(sigProp) * sigProp.SamplingRateHz))));
			MarkerOutReach_Rise_EdgeOffset_Pts = ((int)(Math.Round((GetTotalPulseMarkerOutreach_BWD_Sec(sigProp) * sigProp.SamplingRateHz))));
			// Never below one sample: 600 ns at 100 MHz is 60 points, at 1 MHz 0.6 rounds to 1,
			// and at 0.5 MHz 0.3 rounds to 0 and is raised to 1.
			SignalStartTriggerWidth_Pts = ((int)(Math.Max(1, Math.Round((SignalStartTriggerWidthSec * sigProp.SamplingRateHz)))));
			SignalStart_Offset = ((int)(Math.Round((HWLimit.EventDelay_Sec * sigProp.SamplingRateHz))));
			PulseStartOffset = ((int)(Math.Round((HWLimit.EventDelay_Sec * sigProp.SamplingRateHz))));
		}


		/// <summary>
		/// Each value is applied to both rise and fall of its band only when its magnitude is below
		/// 1e-5 s; otherwise that band is left unchanged. The derived sample offsets and
		/// MinSeperableDistance are not recomputed here.
		/// </summary>
		public static void SetInternalPulseGate_Sec(double forHigh, double forLow)
		{
			if ((System.Math.Abs(forHigh) < 0.00001))
			{
				InternalPulseGate_Rise_Offset_High_Sec = forHigh;
				InternalPulseGate_Fall_Offset_High_Sec = forHigh;
			}
			if ((System.Math.Abs(forLow) < 0.00001))
			{
				InternalPulseGate_Rise_Offset_Low_Sec = forLow;
				InternalPulseGate_Fall_Offset_Low_Sec = forLow;
			}
		}
		/// <summary>
		/// Starts from NFir samples and, for each enabled gate marker, raises it to the largest of
		/// the fall reach, the negated rise reach and their sum, truncated to int, then adds 2.
		/// E.g. at 100 MHz with only the internal gate at -270 ns in the low band: fall -27, rise
		/// 27, sum 0, giving max(20, 27) + 2 = 29.
		/// </summary>
		private static int GetMinSeperableDistance(SignalProperties sigProp)
		{
			double SamplingRateHz = sigProp.SamplingRateHz;
			int distPts = NFir;

			double eventDelaySec = HWLimit.EventDelay_Sec;


			// Pulse gate 
			if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0))
			{
				double pts_fall = ((PulseGate_Fall_Offset_Sec + eventDelaySec) * SamplingRateHz);
				// Negated so a lead before the pulse counts as a positive distance.
				double pts_rise = (0 - (PulseGate_Rise_Offset_Sec + eventDelaySec) * SamplingRateHz);
				double pts_max = pts_fall;
				pts_max = System.Math.Max(pts_max, pts_rise);
				pts_max = System.Math.Max(pts_max, (pts_fall + pts_rise));
				distPts = ((int)(System.Math.Max(distPts, pts_max)));
			}

			// Internal Pulse gate 
			if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0))
			{
				double pts_fall = 0;
				double pts_rise = 0;
				if ((sigProp.FrequencyHz > LowbandHz))
				{
					pts_fall = InternalPulseGate_Fall_Offset_High_Sec * SamplingRateHz;
					pts_rise = (0 - InternalPulseGate_Rise_Offset_High_Sec * SamplingRateHz);
				}
				else
				{
					pts_fall = InternalPulseGate_Fall_Offset_Low_Sec * SamplingRateHz;
					pts_rise = (0 - InternalPulseGate_Rise_Offset_Low_Sec * SamplingRateHz);
				}
				double pts_max = pts_fall;
				pts_max = System.Math.Max(pts_max, pts_rise);
				pts_max = System.Math.Max(pts_max, (pts_fall + pts_rise));
				distPts = ((int)(System.Math.Max(distPts, pts_max)));
			}
			return distPts +2; //2 extra for safety
		}

		/// <summary>
		/// Latest marker edge after a pulse: with both gate markers the larger fall offset wins,
		/// with one its own value, with none 0; the band picks the high or low internal offset. The
		/// result is stored in MarkerOutReach_Fall_EdgeOffset_Sec before being returned.
		/// </summary>
		private static double GetTotalPulseMarkerOutreach_FWD_Sec(SignalProperties sigProp)
		{
			if ((sigProp.FrequencyHz > LowbandHz))
			{
				if (((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0) && (sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0)))
				{
					MarkerOutReach_Fall_EdgeOffset_Sec = System.Math.Max(InternalPulseGate_Fall_Offset_High_Sec, (PulseGate_Fall_Offset_Sec + HWLimit.EventDelay_Sec));
				}
				else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0))
				{
					MarkerOutReach_Fall_EdgeOffset_Sec = (PulseGate_Fall_Offset_Sec + HWLimit.EventDelay_Sec);
				}
				else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0))
				{
					MarkerOutReach_Fall_EdgeOffset_Sec = InternalPulseGate_Fall_Offset_High_Sec;
				}
				else
				{
					MarkerOutReach_Fall_EdgeOffset_Sec = 0;
				}
			}
			else if (((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0) && (sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0)))
			{
				MarkerOutReach_Fall_EdgeOffset_Sec = System.Math.Max(InternalPulseGate_Fall_Offset_Low_Sec, (PulseGate_Fall_Offset_Sec + HWLimit.EventDelay_Sec));
			}
			else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0))
			{
				MarkerOutReach_Fall_EdgeOffset_Sec = (PulseGate_Fall_Offset_Sec + HWLimit.EventDelay_Sec);
			}
			else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0))
			{
				MarkerOutReach_Fall_EdgeOffset_Sec = InternalPulseGate_Fall_Offset_Low_Sec;
			}
			else
			{
				MarkerOutReach_Fall_EdgeOffset_Sec = 0;
			}
			return MarkerOutReach_Fall_EdgeOffset_Sec;
		}

		/// <summary>
		/// Rise-side counterpart: with both markers the smaller, earlier offset wins, and the
		/// result is stored in MarkerOutReach_Rise_EdgeOffset_Sec.
		/// </summary>
		private static double GetTotalPulseMarkerOutreach_BWD_Sec(SignalProperties sigProp)
		{
			if ((sigProp.FrequencyHz > LowbandHz))
			{
				if (((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0) && (sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0)))
				{
					MarkerOutReach_Rise_EdgeOffset_Sec = System.Math.Min(InternalPulseGate_Rise_Offset_High_Sec, (PulseGate_Rise_Offset_Sec + HWLimit.EventDelay_Sec));
				}
				else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0))
				{
					MarkerOutReach_Rise_EdgeOffset_Sec = (PulseGate_Rise_Offset_Sec + HWLimit.EventDelay_Sec);
				}
				else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0))
				{
					MarkerOutReach_Rise_EdgeOffset_Sec = InternalPulseGate_Rise_Offset_High_Sec;
				}
				else
				{
					MarkerOutReach_Rise_EdgeOffset_Sec = 0;
				}
			}
			else if (((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0) && (sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0)))
			{
				MarkerOutReach_Rise_EdgeOffset_Sec = System.Math.Min(InternalPulseGate_Rise_Offset_Low_Sec, (PulseGate_Rise_Offset_Sec + HWLimit.EventDelay_Sec));
			}
			else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate) > 0))
			{
				MarkerOutReach_Rise_EdgeOffset_Sec = (PulseGate_Rise_Offset_Sec + HWLimit.EventDelay_Sec);
			}
			else if ((sigProp.HasMarker(SignalProperties.MarkerType.PulseGate_Internal) > 0))
			{
				MarkerOutReach_Rise_EdgeOffset_Sec = InternalPulseGate_Rise_Offset_Low_Sec;
			}
			else
			{
				MarkerOutReach_Rise_EdgeOffset_Sec = 0;
			}
			return MarkerOutReach_Rise_EdgeOffset_Sec;
		}

		/// <summary>
		/// Looks for option as a substring of the generator's option query reply, so it also
		/// matches inside a longer ID; any exception from the query counts as not present.
		/// </summary>
		private static bool HasOption(Agilent.SSPGU.Hardware.SignalGenerator sg, string option)
		{
			try
			{
				string optionIDs = sg.Query(":DIAG:info:OPT?");
				if (optionIDs.IndexOf(option) >= 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public static int NFir = 20;
		public static int PulseGate_Rise_EdgeOffset = 0;
		public static int PulseGate_Fall_EdgeOffset = 0;
		public static int InternalPulseGate_Rise_EdgeOffset = 0;
		public static int InternalPulseGate_Fall_EdgeOffset = 0;
		/// <summary>
		/// Seconds values written by the outreach helpers during Refresh; 0 until then.
		/// </summary>
		public static double MarkerOutReach_Rise_EdgeOffset_Sec = 0;
		public static double MarkerOutReach_Fall_EdgeOffset_Sec = 0;
		public static int SignalStart_Offset = 0;
		public static int PulseStartOffset = 0;
		public static int MinSeperableDistance = 0;
		public static int MarkerOutReach_Rise_EdgeOffset_Pts = 0;
		public static int MarkerOutReach_Fall_EdgeOffset_Pts = 0;
		public static int SignalStartTriggerWidth_Pts = 0;
		public static int MaxNSeq = 32767;
		public static int MaxSeqRepeat = 65535;
		public static int MaxIQPoints = (1024 * 1024 * 8);
		public static double MaxOffTimeSupported  = 0.05;

		/// <summary>
		/// Initial values; the external gate offsets are never changed here, while every Refresh
		/// overwrites the four internal ones.
		/// </summary>
		private static double PulseGate_Rise_Offset_Sec = -50E-9;
		private static double PulseGate_Fall_Offset_Sec = 50E-9;
		private static double InternalPulseGate_Rise_Offset_High_Sec = -50E-9;
		private static double InternalPulseGate_Fall_Offset_High_Sec = -40E-9;
		private static double InternalPulseGate_Rise_Offset_Low_Sec = -270E-9;
		private static double InternalPulseGate_Fall_Offset_Low_Sec = -260E-9;
		/// <summary>
		/// Copied once when the type is initialized, so later changes to HWLimit.LowbandHz are not
		/// seen here.
		/// </summary>
		private static double LowbandHz = HWLimit.LowbandHz;
		private static double SignalStartTriggerWidthSec = 600E-9;
	}
}
