using System;
using SolleTix.Engine.Exceptions;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
    /// <summary>
    /// Trapezoidal envlope, with optional parameters.
    /// </summary>
    [Serializable]
    public class Envelope_Std_Trapezoidal : Envelope_Std
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Envelope_Std_Trapezoidal()
            : base() { }

        /// <summary>
        /// Constructor, using an existing instance.
        /// </summary>
        /// <param name="copy">The existing instance to copy from.</param>
        public Envelope_Std_Trapezoidal(Envelope copy) : base(copy) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Envelope_Std_Trapezoidal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        /// <summary>
        /// Clone a copy of the envelope.
        /// </summary>
        /// <returns>The result instance.</returns>
        public override Envelope Clone()
        {
            Envelope_Std_Trapezoidal result = new Envelope_Std_Trapezoidal();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Get the result IQ sequence given a sampling rate.
        /// </summary>
        /// <param name="samplingRateHz">The sampling rate.</param>
        /// <param name="errorSec">The error of the length in second.</param>
        /// <returns>The result IQ sequence.</returns>
        public override IQData GetProfile(double samplingRateHz, out double errorSec)
        {
            VerifySamplingRate(samplingRateHz);

            errorSec = 0;
            int expSize = EstProfieSize(samplingRateHz, out errorSec);

            if (expSize <= 0)
            {
                return new IQData(0, samplingRateHz);
            }

            // Read only after the empty-size return, since the ratios below divide by it.
            double FullWidthSec = this.FullWidthSec;

            //Estimate the size of rising,faling and plat zone. 
            int RiseSize = (int)System.Math.Round(expSize * this.RiseTimeSec / FullWidthSec);
            int FallSize = (int)System.Math.Round(expSize * this.FallTimeSec / FullWidthSec);
            // The plateau absorbs rounding, so the three zones always total expSize.
            int PlatSize = expSize - RiseSize - FallSize;

            IQData target = new IQData(expSize, samplingRateHz);

            //Rising and faling.
            double ri_step = Amplitude / RiseSize;
            // With a zero edge size, its loop does not run.
            double fa_step = Amplitude / FallSize;
            double currentTemp = 0;

            //Rising edge
            for (int i = 0; i < RiseSize; i++)
            {
                // The ramp starts one step above 0 and reaches Amplitude on its last sample. With
                // Amplitude 1 and RiseSize 4, it gives 0.25, 0.5, 0.75 and 1.0.
                target.I[i] = currentTemp + ri_step;
                target.Q[i] = target.I[i];
                currentTemp += ri_step;
            }

            int T1 = RiseSize + PlatSize;

            //Plat zone
            for (int i = RiseSize; i < T1; i++)
            {
                target.I[i] = Amplitude;
                target.Q[i] = Amplitude;
            }

            // Restarts from 0 so the falling edge mirrors the rise.
            currentTemp = 0;
            //Falling edge.
            for (int i = expSize - 1; i > T1 - 1; i--)
            {
                // Filled from the end backwards: the last sample is one step, and the sample at T1
                // reaches Amplitude.
                target.I[i] = currentTemp + fa_step;
                target.Q[i] = target.I[i];
                currentTemp += fa_step;
            }

            return target;
        }

    }
}
