using System;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// Abstract base class of all types of Envelope.
    /// </summary>
    [Serializable]
    public abstract class Envelope : PBPersist
    {
        /// <summary>
        /// Clone a copy of the envelope.
        /// </summary>
        /// <returns>The result instance.</returns>
        public abstract Envelope Clone();

        /// <summary>
        /// Get the full width of this envelope.
        /// </summary>
        public abstract double FullWidthSec
        {
            get;
        }

        /// <summary>
        /// Copy from another envelope of the same type.
        /// </summary>
        /// <param name="copy">The envelope to copy from.</param>
        public abstract void Copy(Envelope copy);

        /// <summary>
        /// Gets or sets the rise time (in seconds) of this enveloper.
        /// </summary>
        public abstract double RiseTimeSec
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the fall time (in seconds) of this envelope.
        /// </summary>
        public abstract double FallTimeSec
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the width time at 6dB of the magnitude.
        /// </summary>
        public abstract double WidthTimeAt6DB_Sec { get; } 

        /// <summary>
        /// Gets or sets the width time at 100% level of the magnitude.
        /// </summary>
        public abstract double WidthTimeAt100_Sec { get; set;}

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Envelope() { }

        /// <summary>
        /// Constructor, using an existing instance as the source.
        /// </summary>
        /// <param name="copy">The existing instance to use as the source.</param>
        public Envelope(Envelope copy)
        {
            // Copy dispatches to the derived override. It runs before the derived constructor
            // body, so it must not rely on anything that body sets. The override may throw if the
            // runtime types differ.
            Copy(copy);
        }

        #endregion

        /// <summary>
        /// Get the result IQ sequence given a sampling rate.
        /// </summary>
        /// <param name="samplingRateHz">The sampling rate.</param>
        /// <param name="errorSec">The error of the length in second.</param>
        /// <returns>The result IQ sequence.</returns>
        public abstract IQData GetProfile(double samplingRateHz, out double errorSec);
       
        /// <summary>
        /// Get the estimated profile size at certain sampling rate.
        /// </summary>
        /// <param name="samplingRateHz">Sampling rate.</param>
        /// <param name="errorSec">Estimated profile length - FullWidthSec.</param>
        /// <returns>The estimated porfile size.</returns>
        public virtual int EstProfieSize(double samplingRateHz, out double errorSec)
        {
            // The sample count is rounded to the nearest whole sample, so errorSec may be negative
            // or positive and stays within half a sample period. For example, 1.234e-6 s at 1e6 Hz
            // rounds to 1 sample, giving errorSec = 1e-6 - 1.234e-6 = -0.234e-6 s.
            int size = (int)System.Math.Round(this.FullWidthSec * samplingRateHz);
            errorSec = size / samplingRateHz - this.FullWidthSec;
            return size;
        }

        /// <summary>
        /// Indicates whether this instance is equal to input envelope.
        /// </summary>
        /// <param name="target">The target envelope for comparison.</param>
        /// <returns>True or false.</returns>
        public virtual bool IsEqualTo(Envelope target)
        {
            // Same reference is equal. Otherwise target must be non-null, because it reaches
            // target.GetType() below.
            if (this == target)
                return true;

            // The runtime types must match exactly, so a derived instance never equals a
            // base-typed one.
            if (this.GetType() != target.GetType())
                return false;

            // The tolerance is half of one hardware time step, and the comparison is strict.
            // Values less than half a step apart count as equal.
            double t = HWLimit.TimeResolution / 2;

            if (System.Math.Abs(this.RiseTimeSec - target.RiseTimeSec) < t &&
              System.Math.Abs(this.FallTimeSec - target.FallTimeSec) < t &&
              System.Math.Abs(this.WidthTimeAt100_Sec - target.WidthTimeAt100_Sec) < t)
                return true;

            return false;
        }

        /// <summary>
        /// Indicates whether this instance is equal to input envelope.
        /// </summary>
        /// <param name="target">The target envelope for comparison.</param>
        /// <param name="TimeResolution">The time period for comparison.</param>
        /// <returns>True or false.</returns>
        public virtual bool IsEqualTo(Envelope target, double TimeResolution)
        {
            // Same rules as the overload above, but the caller supplies the resolution.
            if (this == target)
                return true;

            if (this.GetType() != target.GetType())
                return false;

            // With TimeResolution of 0 no difference is below the bound, so only the reference
            // check above can return true.
            if (System.Math.Abs(this.RiseTimeSec - target.RiseTimeSec) < TimeResolution / 2 &&
              System.Math.Abs(this.FallTimeSec - target.FallTimeSec) < TimeResolution / 2 &&
              System.Math.Abs(this.WidthTimeAt100_Sec - target.WidthTimeAt100_Sec) < TimeResolution / 2)
                return true;

            return false;
        }


        /// <summary>
        /// Verify a set of parameters.
        /// </summary>
        /// <param name="rise">Rise time in second.</param>
        /// <param name="fall">Fall time in second.</param>
        /// <param name="width">Width time at 100% level in second.</param>
        protected void Validate(double rise, double fall, double width)
        {
            // Zero is allowed. Values below zero throw VerificationException, while values above
            // the hardware limit throw InvalidParameterException, so callers must expect both
            // types.
            if (rise < 0)
                throw new VerificationException(StringResource.RiseTimeLargerThan0);

            if (fall < 0)
                throw new VerificationException(StringResource.FallTimeLargerThan0);

            if (width < 0)
                throw new VerificationException(StringResource.WidthTimeLargerThan0);

            // The upper limit is inclusive: a value equal to PulseDim_Max passes.
            if (rise > HWLimit.PulseDim_Max)
                throw new InvalidParameterException(StringResource.GetRiseTimeOutofRangeStr(HWLimit.PulseDim_Max));
            if (fall > HWLimit.PulseDim_Max)
                throw new InvalidParameterException(StringResource.GetFallTimeOutofRangeStr(HWLimit.PulseDim_Max));
            if (width > HWLimit.PulseDim_Max)
                throw new InvalidParameterException(StringResource.GetWidthTimeOutofRangeStr(HWLimit.PulseDim_Max));
        }

        /// <summary>
        /// Verify the sampling rate.
        /// </summary>
        /// <param name="samplingrate">The sampling rate input.</param>
        protected void VerifySamplingRate(double samplingrate)
        {
            // Both sampling-rate bounds are inclusive.
            if (samplingrate < HWLimit.ArbSamplingRate_Min || samplingrate > HWLimit.ArbSamplingRate_Max)
                throw new InvalidParameterException(StringResource.GetSamplingRateOutofRangeStr(HWLimit.ArbSamplingRate_Min, HWLimit.ArbSamplingRate_Max));
        }
    }
}
