using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// Raised cosine envlope, with optional parameters.
    /// </summary>
    [Serializable]
    public class Envelope_Std_RaisedCosine : Envelope_Std
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Envelope_Std_RaisedCosine()
            : base() { }

        /// <summary>
        /// Constructor, using an existing instance.
        /// </summary>
        /// <param name="copy">The existing instance to copy from.</param>
        public Envelope_Std_RaisedCosine(Envelope copy) : base(copy) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Envelope_Std_RaisedCosine(SerializationInfo info, StreamingContext context)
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
            Envelope_Std_RaisedCosine result = new Envelope_Std_RaisedCosine();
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
            double FullWidthSec = this.FullWidthSec;

            // A size of zero or less yields an empty profile at the requested rate.
            if (expSize <= 0)
            {
                return new IQData(0, samplingRateHz);
            }

            //Estimate the size of rising,faling and plat zone. 
            int RiseSize = (int)System.Math.Round(expSize * this.RiseTimeSec / FullWidthSec);
            // Edge sizes scale with their share of the full width. The plateau takes the rest, so
            // the three always add up to expSize. For example, expSize 100, rise 10 ns, fall 20 ns
            // and width 100 ns give 10, 20 and 70.
            int FallSize = (int)System.Math.Round(expSize * this.FallTimeSec / FullWidthSec);
            int PlatSize = expSize - RiseSize - FallSize;

            IQData target = new IQData(expSize, samplingRateHz);

            //Rising and faling.
            double step = 3.1415926 / RiseSize;
            // The pi/2 shift makes (sin(x - pi/2) + 1) / 2 start at 0. With RiseSize 4, the
            // samples are 0, 0.146, 0.5 and 0.854 times Amplitude. The peak is left to the
            // plateau.
            double shift = 1.5707963;

            //Rising edge
            for (int i = 0; i < RiseSize; i++)
            {
                target.I[i] = Amplitude * (System.Math.Sin(step * i - shift) + 1) / 2.0;
                target.Q[i] = target.I[i];
            }

            int T1 = RiseSize + PlatSize;

            //Plat zone
            for (int i = RiseSize; i < T1; i++)
            {
                target.I[i] = Amplitude;
                target.Q[i] = Amplitude;
            }

            //sine falling zone.
            int index = 0;
            // With a zero edge size the step becomes infinite, but the matching loop does not run.
            step = 3.1415926 / FallSize;

            // Filled from the last sample backwards with the rising curve, so the fall mirrors the
            // rise and the final sample is 0.
            for (int i = expSize - 1; i > T1 - 1; i--)
            {
                target.I[i] = Amplitude * (System.Math.Sin(step * index - shift) + 1) / 2.0;
                target.Q[i] = target.I[i];
                index++;
            }

            return target;
        }

    }
}
