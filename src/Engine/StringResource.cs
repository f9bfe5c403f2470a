/*
 * Holds the engine's user-facing error text. Static builders format range messages from numeric
 * limits, and read-only strings serve as exception titles and messages. Most range builders pick a
 * parameter name and unit and pass both limits to MakeOutOfRangeString, converting units first
 * where the display unit differs from the input. Exceptions such as FWNotSupportedException and
 * NoLicenseException build their text from these fields. The compression code throws with
 * PulseCannotOverlap, SegmentNotOddPts, NoEnoughArbMemory and NoEnoughSegment.
 */
using System;

namespace SolleTix.Engine {
    public class StringResource {
        /// <summary>
        /// Converts seconds to whole nanoseconds, rounding each limit before formatting: limits of
        /// 0 and 1.5e-6 seconds give "Event Delay Must be Between 0nSec and 1500nSec Inclusive".
        /// </summary>
        public static string GetUserDefinedDelayOutofRangeStr(double minSec, double maxSec){
            long minNS = (long)System.Math.Round(minSec * 1000000000); //shows the delay as an integer
            long maxNS = (long)System.Math.Round(maxSec * 1000000000); //shows the delay as an integer
            string unit = "nSec";
            string parameter = "Event Delay";
            return MakeOutOfRangeString(parameter, minNS, maxNS, unit);
        }

        /// <summary>
        /// The rise, fall, width jitter, object length, repetition interval and pulse width
        /// messages share one form. Their lower bound is fixed at 0, and the maximum is shown in
        /// seconds exactly as passed, with no unit scaling.
        /// </summary>
        public static string GetRiseTimeOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Rise Time";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }

        public static string GetFallTimeOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Fall Time";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }
        public static string GetWJitterOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Width Jitter";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }
        public static string GetObjectLengthOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Object Length";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }
        public static string GetPIOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Repetition Interval";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }
        public static string GetWidthTimeOutofRangeStr(double max){
            string unit = "Second";
            string parameter = "Pulse Width";
            return MakeOutOfRangeString(parameter, 0, max, unit);
        }

        /// <summary>
        /// Limits arrive in dB and are shown unchanged.
        /// </summary>
        public static string GetAMStepAmpOutofRangeStr(double minDB, double maxDB){
            string unit = "dB";
            string parameter = "AM Step Amplitude";
            return MakeOutOfRangeString(parameter, minDB, maxDB, unit);
        }

        /// <summary>
        /// For limits of -20 and 0 the text reads "Power Scale Must be Between -20dB and 0dB
        /// Inclusive".
        /// </summary>
        public static string GetPowerScaleOutofRangeStr(double minDB, double maxDB){
            string unit = "dB";
            string parameter = "Power Scale";
            return MakeOutOfRangeString(parameter, minDB, maxDB, unit);
        }

        /// <summary>
        /// Divides Hz by one million without rounding, so -2.5e6 is shown as -2.5MHz.
        /// </summary>
        public static string GetFrequencyOffsetOutofRangeStr(double minHz, double maxHz){
            string unit = "MHz";
            string parameter = "Frequency Offset";
            return MakeOutOfRangeString(parameter, minHz/1000000, maxHz/1000000, unit);
        }

        /// <summary>
        /// Radian limits are shown as given.
        /// </summary>
        public static string GetPhaseOffsetOutofRangeStr(double min, double max){
            string unit = "rad";
            string parameter = "Phase Offset";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        /// <summary>
        /// Unlike the frequency offset message, rounds to whole MHz with Math.Round, whose default
        /// rounds halves to even: 1.6e6 Hz and 2.5e6 Hz both show as 2.
        /// </summary>
        public static string GetChirpDevOutofRangeStr(double minHz, double maxHz){
            int minMHz = (int)System.Math.Round(minHz/1000000);
            int maxMHz = (int)System.Math.Round(maxHz/1000000);

            string unit = "MHz";
            string parameter = "Chirp Deviation";
            return MakeOutOfRangeString(parameter, minMHz, maxMHz, unit);
        }

        /// <summary>
        /// Builds its own sentence from a single upper limit rounded to whole MHz per microsecond;
        /// 50e6 gives "...Less Than or Equal to 50MHz/uSec".
        /// </summary>
        public static string GetChirpRangeOutofRangeStr(double maxHzPeruSec){
            int maxStr = (int)System.Math.Round(maxHzPeruSec/1000000);
            return "Chirp Range Must be Less Than or Equal to " + maxStr.ToString() + "MHz/uSec";
        }

        public static string GetModAttenOutofRangeStr(double min_db, double max_db){
            string unit = "dB";
            string parameter = "Modulation Attenuation";
            return MakeOutOfRangeString(parameter, min_db, max_db, unit);
        }

        /// <summary>
        /// Attenuator and ALC level limits are shown as passed, in dB and dBm respectively.
        /// </summary>
        public static string GetALCAttenOutofRangeStr(double min, double max){
            string unit = "dB";
            string parameter = "Attenuator";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        public static string GetALCLevelOutofRangeStr(double min, double max){
            string unit = "dBm";
            string parameter = "ALC Level";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        /// <summary>
        /// RF frequency and arb sampling rate limits stay in Hz without scaling.
        /// </summary>
        public static string GetFrequencyOutofRangeStr(double min, double max){
            string unit = "Hz";
            string parameter = "RF Frequency";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        /// <summary>
        /// RF output power limits are shown as passed, in dBm.
        /// </summary>
        public static string GetAmpliduteOutofRangeStr(double min, double max){
            string unit = "dBm";
            string parameter = "RF Output Power";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        public static string GetSamplingRateOutofRangeStr(double min, double max){
            string unit = "Hz";
            string parameter = "Arb Sampling Rate";
            return MakeOutOfRangeString(parameter, min, max, unit);
        }

        /// <summary>
        /// Multiplies seconds by 1e9 and prints the product directly, without the rounding the
        /// delay message applies.
        /// </summary>
        public static string GetLastPulseOfftimeShortStr(double minSec){
            return "Last Pulse's Off Time Must be Greater Than or Equal to " + (minSec*1e9).ToString() + "nSec";
        }

        /// <summary>
        /// Quotes the name inside the lookup-failure text; GetNoPatternStr does the same for
        /// patterns.
        /// </summary>
        public static string GetNoPulseStr(string pulseName){
            return "Cannot find pulse \"" + pulseName + "\" in Pulse Library";
        }

        public static string GetNoPatternStr(string patternName){
            return "Cannot find pattern \"" + patternName + "\" in Pattern Library";
        }

        /// <summary>
        /// The nested name comes first in the text and the nesting name second, the reverse of the
        /// parameter order.
        /// </summary>
        public static string GetInvalidPatternNestingStr(string NestingName, string NestedName){
            return "Cannot Nest \"" + NestedName + "\" into \"" + NestingName + "\"";
        }

        /// <summary>
        /// Shared range format. Number and unit are joined with no space, and double.ToString
        /// follows the current culture, so the decimal separator depends on the machine.
        /// </summary>
        private static string MakeOutOfRangeString(string ParameterName, double min, double max, string unit){
            return ParameterName + " Must be Between " + min.ToString() + unit + " and " + max.ToString() + unit + " Inclusive";
        }

        /// <summary>
        /// Joined between the message parts of the firmware and license exceptions.
        /// </summary>
        public static readonly string SizeLargerThan0 = "Size Must be Larger Than or Equal to 0";
        public static readonly string Space = " ";
        public static readonly string PRIShorterThanOnTime = "Repetition Interval Must be Longer Than or Equal to the Object Length";
        public static readonly string NoEnoughSamplePoints = "Cannot Generate Signal. The Signal is Less Than 60 Sample Points. "
                                                           + "Please Increase Sampling Rate or Increase Signal Duration.";
        public static readonly string IncorrectEstimation = "Estimated Size does not Match the Calculated Size";
        /// <summary>
        /// Thrown by QualifiedCompressionUnit.AddFullPulse when a pulse's off time is negative.
        /// </summary>
        public static readonly string PulseCannotOverlap = "Pulses Cannot Overlap";
        public static readonly string NoRoomForPulseMakrer = "Not Enough Padding for Marker";
        /// <summary>
        /// Thrown by Compressor when a running block address comes out odd.
        /// </summary>
        public static readonly string SegmentNotOddPts = "Sequence Should Start From an Even Address";
        /// <summary>
        /// NoEnoughArbMemory and NoEnoughSegment are the messages of SGMemoryUsageMonitor's memory
        /// and sequence-count checks.
        /// </summary>
        public static readonly string NoEnoughArbMemory = "Signal Size is too Large to Download to Arb Memory";
        public static readonly string NoEnoughSegment = "Number of Signal Segments is too Large to Download to Sequence Memory";

        public static readonly string RiseTimeLargerThan0 = "Rise Time Must be Greater Than or Equal to 0 Seconds";
        public static readonly string FallTimeLargerThan0 = "Fall Time Must be Greater Than or Equal to 0 Seconds";
        public static readonly string WidthTimeLargerThan0 = "Width Time Must be Greater Than or Equal to 0 Seconds";
        public static readonly string InvalidEnvelopType = "Invalid Envelope Type";
        public static readonly string InvalidEnvelopGeneratorType = "Invalid Envelope Generator Type";
        public static readonly string EmptyProfile = "Profile Cannot be Empty";
        public static readonly string EmptyIQ = "Custom IQ Data Cannot be Empty";
        public static readonly string CustomProfileSamplingRateNotMatch = "Custom Profile's Sampling Rate Must Equal The Pattern's Sampling Rate";
        public static readonly string CustomIQSamplingRateNotMatch = "Custom IQ's Sampling Rate Must Equal The Pattern's Sampling Rate";

        public static readonly string TransitTimeGreaterThan0 = "Transit Time Must be Greater Than or Equal to 0 Seconds";

        public static readonly string AMLinearScaleGreaterThan0 = "AM Linear Scale Must be Greater Than 0";

        public static readonly string StepSizeGreaterThan0 = "Step Size Must be Greater Than or Equal to 0 Seconds";

        public static readonly string PatternSizeGreaterThan0 = "Pattern Size Must be Greater Than 0";
        /// <summary>
        /// Holds the same text as InvalidPattern below; the two fields are separate, so changing
        /// one leaves the other as it is.
        /// </summary>
        public static readonly string InvalidPatternArray = "Invalid Pattern";
        public static readonly string InvalidPatternBit = "Pattern Bit Must be Either 0 or 1";
        public static readonly string ArraySizeMismatch = "Array Size Mismatch";
        public static readonly string FMStepArraySizeMismatch = "FM Offset Array Size Must Equal Step Size Array Size";
        public static readonly string AMStepArraySizeMismatch = "AM Amplitude Array Size Must Equal Step Size Array Size";
        public static readonly string InvalidQPSKArraySize = "Invalid QPSK Array Size";

        public static readonly string NoJitterTypeForOfftime = "Cannot Set Jitter Type When Object Type is Off Time";
        public static readonly string NoPRIForOfftime = "Cannot Set Repetition Interval When Object Type is Off Time";
        public static readonly string NoJitterDevForOfftime = "Cannot Set Jitter Deviation When Object Type is Off Time";
        public static readonly string NoFreqOffsetForOfftime = "Cannot Set Frequency Offset When Object Type is Off Time";
        public static readonly string NoPhaseOffsetForOfftime = "Cannot Set Phase Offset When Object Type is Off Time";
        public static readonly string NoScaleForOfftime = "Cannot Set Scale When Object Type is Off Time";
        public static readonly string NoNRepeatForOfftime = "Cannot Set Number of Repeats When Object Type is Off Time";
        public static readonly string NoDurationForPulseAndPattern = "Duration Can Only be Set When Object Type is Off Time";
        public static readonly string ExpandedItemReferToPulse = "Expanded Pattern Item Must be Refence to Pulse";
        public static readonly string ExpandedItemNRepEqualTo1 = "Expanded Pattern Item's Number of Repeats Must be 1";

        public static readonly string NoPulseToCreatePatternItem = "There Must be At Least One Pulse to Create New Pattern Item";
        public static readonly string InvalidPatternItem = "Invalid Pattern Item";
        public static readonly string InvalidPatternLibrary = "Invalid Pattern Library";
        public static readonly string InvalidBarkerCodeLength = "Invalid Barker Code Length";

        /// <summary>
        /// Used by IncompatibleFileVersoinException either alone or after the quoted file name.
        /// </summary>
        public static readonly string InvalidFileVersionFormat = "Incompatible File Version or Format";

        public static readonly string ArrayIndexOutofRange = "Array Index Out of Range";
        public static readonly string IndexOutofRange = "Index Out of Range";

        public static readonly string InvalidEnumerationValue = "Invalid Enumeration Value";

        /// <summary>
        /// FWNotSupport titles FWNotSupportedException; AppNeedFWVersion and OrLater surround the
        /// version in its message.
        /// </summary>
        public static readonly string FWNotSupport = "Firmware version not Supported";
        public static readonly string AppNeedFWVersion = "This Application Requires Signal Generator Firmware Version";
        public static readonly string OrLater = "Or Later";
        /// <summary>
        /// AppNeedOption prefixes the option name in NoLicenseException, whose title is
        /// OptionNotFound.
        /// </summary>
        public static readonly string AppNeedOption = "The Application Needs Option";
        public static readonly string OptionNotFound = "Option not Found";

        /// <summary>
        /// Used as both title and message by InvalidVersionFormatException when no message is
        /// given.
        /// </summary>
        public static readonly string InvalidFWVersionFormat = "Unrecognized Firmware Version Format";
        /// <summary>
        /// Title of InvalidPatternException, and its whole message in the parameterless form.
        /// </summary>
        public static readonly string InvalidPattern = "Invalid Pattern";
        /// <summary>
        /// Title of InvalidPulseException.
        /// </summary>
        public static readonly string InvalidPulse = "Invalid Pulse";
        /// <summary>
        /// InvalidPulseType and InvalidModType are the fixed messages of InvalidPulseTypeException
        /// and InvalidModulationTypeException.
        /// </summary>
        public static readonly string InvalidPulseType = "Invalid Pulse Type";
        public static readonly string InvalidModType = "Invalid Modulation Type";

        /// <summary>
        /// Title of IncompatibleFileVersoinException and, when a file name is given, the start of
        /// its message.
        /// </summary>
        public static readonly string CannotOpenFile = "Cannot Open File";
        public static readonly string FunctionNotImpl = "Function not implemented";
        public static readonly string InstrumentError = "Instrument Error";
        public static readonly string InvalidSG = "No Signal Generator Connection Detected";
        public static readonly string InvalidSA = "No Spectrum Analyzer Connection Detected";
        public static readonly string InvalidType = "Invalid Type";
        public static readonly string InvalidEnum_Event = "Invalid Event Type Enumeration Value";
        public static readonly string InvalidEnum_Pulse = "Invalid Pulse Type Enumeration Value";
        public static readonly string InvalidEnum_Mod = "Invalid Modulation Type Enumeration Value";
        public static readonly string InvalidEnum_Ref = "Invalid Object Type Enumeration Value";
        public static readonly string InvalidEnum_Jitter = "Invalid Jitter Type Enumeration Value";
        public static readonly string InvalidEnum_ChirpDir = "Invalid Chirp Direction Type Enumeration Value";
        public static readonly string InvalidEnum_Connect = "Invalid Connection Type Enumeration Value";
        public static readonly string UnexpectedError = "Unexpected Error";
        public static readonly string InvalidParameter = "Invalid Parameter";
        public static readonly string InvalidSASolve = "Please Reconnect to a Spectrum Analyzer,"
            + "Disable the Auto-correction, or Disable "
            + "both RF Flatness and Image Rejection Corrections";

        //for arb events downloading when not playing
        public static readonly string IncompleteDownload = "Download Operation Incomplete";
        public static readonly string IncompleteDownloadPlay = "Download and Play Operation Incomplete";

        //for pattern and pulse searching
        public static readonly string CannotFindPattern = "Cannot find pattern in the pattern library";
        public static readonly string CannotFindPulse = "Cannot find pulse in the pulse library";
        public static readonly string EmptyPattern = "The Pattern or It's Items are Empty";

        //for name based libraries
        public static readonly string CannotFindElement = "Cannot Find Element";
        public static readonly string NameNotEmpty = "Name Cannot be Empty";
        public static readonly string NameAlreadyExist = "Name Already Exists";
        public static readonly string ObjectAlreadyExist = "Object Already Exists in the Library";
    }
}
