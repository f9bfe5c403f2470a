/*
 * Holds static limits for frequency, amplitude, arbitrary-waveform sizes, delays and modulation
 * parameters, and the modulators read these limits when they validate input. Refresh sets the
 * event pre-delay from the carrier frequency and the time resolution from the sampling rate.
 * EventDelay_Sec adds that pre-delay to a user delay whose setter range-checks it. All of this is
 * shared static state, so a call to Refresh changes the values every later reader sees.
 */
using Agilent.SSPGU.Hardware;

namespace SolleTix.Engine
{
    public class HWLimit
    {
        /// <summary>
        /// the private constructor stops instances from being created; everything is reached
        /// through the type.
        /// </summary>
        private HWLimit() { }


        internal static double Frequency_Min = 100000;
        internal static double Frequency_Max = 1.0e12;
        public static double Amplitude_Min = -135;
        internal static double Amplitude_Max = 25;
        public static double AMStepAmplitude_Max = 300;
        public static double AMStepAmplitude_Min = -300;
        public static double PowerScale_Max_dB = 300;
        public static double PowerScale_Min_dB = -300;
        public static double PhaseOffset_Max_rad = 300;
        public static double PhaseOffset_Min_rad = -300;
        public static double FreqOffset_Max_Hz = 1.0E12;
        public static double FreqOffset_Min_Hz = -1.0E12;
        internal static double PulseDim_Max = 1.0e8;
        internal static double PI_Max = 1.0e15;
        internal static double ObjectLength_Max = 1.0e14;
        internal static double ALCLevel_Min = -20;
        internal static double ALCLevel_Max = 25;
        internal static double Attenuator_Min = 0;
        internal static double Attenuator_Max = 115;


        internal static double ModAttenuator_Max = 40;
        internal static double ModAttenuator_Min = 0;

        internal static double ArbSamplingRate_Min = 1;
        internal static double ArbSamplingRate_Max = 100000000;
        internal static int ArbMemSize_Max = 33554430;
        internal static int ArbSegmentSize_Min = 60;
        internal static int ArbSeqSize_Max = 32768;
        internal static int SingleSeqReptition_Max = 65535;
        internal static bool ArbSeqStartFromEven = true;
        internal static double TimeResolution = 1e-8;

        public static double BasebandFreqDev_Max = 4.0E7;
        internal static double ChirpRateHzPerUSec_Max = 80E6;

        internal static double UserDefinedDelay_Max = 50e-9;
        internal static double UserDefinedDelay_Min = -50e-9;

        /// <summary>
        /// computed on every read. For example, after Refresh at a frequency of 3.2e9 Hz or more
        /// (40 ns) with a user delay of 10 ns, it returns 50 ns.
        /// </summary>
        internal static double EventDelay_Sec
        {
            get
            {
                return EventDelayPreDelay + UserDefinedDelay;
            }
        }

        /// <summary>
        /// must be called again whenever the frequency or sampling rate changes, otherwise
        /// EventDelay_Sec and TimeResolution keep their old values. At exactly LowbandHz the 40 ns
        /// branch is taken. A sampling rate of 1e8 Hz gives a resolution of 1e-8 s, and a rate of 0
        /// gives Infinity.
        /// </summary>
        internal static void Refresh(SignalProperties sigProp, SignalGenerator sg)
        {
            if (sigProp.FrequencyHz >= HWLimit.LowbandHz)
                EventDelayPreDelay = 40e-9; // 40ns
            else
                EventDelayPreDelay = 50e-9; // 50ns

            TimeResolution = 1 / sigProp.SamplingRateHz;
        }

        internal static double LowbandHz = 3.2e9;
        private static double EventDelayPreDelay = 50e-9;

        internal static double NarrowPulseSize_Sec = 1e-6;

        /// <summary>
        /// a value outside ±50 ns throws InvalidParameterException and keeps the previous delay;
        /// the limits themselves are accepted.
        /// </summary>
        internal static double UserDefinedDelay
        {
            get
            {
                return _userDefinedDelay;
            }
            set
            {
                if ((value > UserDefinedDelay_Max) || (value < UserDefinedDelay_Min))
                    throw new Exceptions.InvalidParameterException(
                        StringResource.GetUserDefinedDelayOutofRangeStr(
                        UserDefinedDelay_Min,
                        UserDefinedDelay_Max)
                        );
                _userDefinedDelay = value;
            }
        }
        private static double _userDefinedDelay = 0.0;
    }
}
