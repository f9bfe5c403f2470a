using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// The custom envelope via an IQ sequence.
    /// </summary>
    [Serializable]
    public class Envelope_CustomIQ : Envelope, ISerializable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Envelope_CustomIQ()
            :
            base()
        {
            // The default rate 1e+08 Hz (100 Msps) matches the SamplingRateHz documentation and
            // the deserialization fallback, so all three should change together.
            _data = new IQData();
            _data.SamplingRateHz = 1e+08;
        }

        /// <summary>
        /// Constructor the sizing.
        /// </summary>
        /// <param name="size">The data size.</param>
        public Envelope_CustomIQ(int size, double samplingRate)
            :
            base()
        {
            // The sample count and sampling rate go straight to IQData; this constructor adds no
            // checks of its own.
            _data = new IQData(size, samplingRate);
        }

        /// <summary>
        /// Constructor, using an existing instance.
        /// </summary>
        /// <param name="copy">The existing instance to copy from.</param>
        public Envelope_CustomIQ(Envelope copy) : base(copy) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Envelope_CustomIQ(SerializationInfo info, StreamingContext context)
            :
            base()
        {
            // A missing or unreadable "Data" entry does not fail the load. The envelope comes back
            // with default empty data at 100 Msps. The base is built with base(), not from info,
            // so base members are not restored here.
            try
            {
                _data = (IQData)info.GetValue("Data", typeof(IQData));
            }
            catch (Exception)
            {
                _data = new IQData();
                _data.SamplingRateHz = 1e+08;
            }
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key "Data" must match the one read by the deserialization constructor.
            info.AddValue("Data", _data);
        }

        #endregion

        /// <summary>
        /// Gets the length.
        /// </summary>
        public int DataLength
        {
            get
            {
                // Returns 0 when no data is set, instead of throwing.
                if (_data == null)
                    return 0;

                return _data.Length;
            }
        }


        /// <summary>
        /// Gets the I data.
        /// </summary>
        /// <returns>The I sequence.</returns>
        public double[] GetIClone()
        {
            // Returns a copy, so a caller cannot change the samples without going through the
            // setters that call SetDirty.
            return _data.I.Clone() as double[];
        }

        /// <summary>
        /// Get the Q data.
        /// </summary>
        /// <returns>The Q sequence.</returns>
        public double[] GetQClone()
        {
            return _data.Q.Clone() as double[];
        }

        /// <summary>
        /// Gets the I data at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <returns>The I double value.</returns>
        public double GetIAt(int index)
        {
            return _data.I[index];
        }

        /// <summary>
        /// Gets the Q data at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <returns>The Q double value.</returns>
        public double GetQAt(int index)
        {
            return _data.Q[index];
        }

        /// <summary>
        /// Sets the I data at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <param name="value">The value to set.</param>
        public void SetIAt(int index, double value)
        {
            // SetDirty only fires when the value actually changes. An index outside the array
            // throws from the array access.
            if (_data.I[index] == value)
                return;

            _data.I[index] = value;
            SetDirty();
        }

        /// <summary>
        /// Sets Q at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <param name="value">The value to set.</param>
        public void SetQAt(int index, double value)
        {
            if (_data.Q[index] == value)
                return;

            _data.Q[index] = value;
            SetDirty();
        }


        /// <summary>
        /// Gets the data.
        /// </summary>
        private IQData Data
        {
            get { return _data; }
        }


        /// <summary>
        /// Gets or sets the sampling rate in Hz. The default is 100 Msps.
        /// </summary>
        public double SamplingRateHz
        {
            get { return _data.SamplingRateHz; }
            set
            {
                // Setting the same rate again does not mark the envelope dirty.
                if (_data.SamplingRateHz == value)
                    return;

                _data.SamplingRateHz = value;
                SetDirty();
            }
        }

        /// <summary>
        /// Set Both I and Q data.
        /// </summary>
        /// <param name="I">The I sequence.</param>
        /// <param name="Q">The Q sequence.</param>
        public void SetIQData(double[] I, double[] Q)
        {
            // Marks the envelope dirty on every call, even when the new sequences equal the old
            // ones.
            _data.SetData(I, Q);
            SetDirty();
        }

        /// <summary>
        /// Copy from another envelope of the same type.
        /// </summary>
        /// <param name="copy">The envelope to copy from.</param>
        public override void Copy(Envelope copy)
        {
            // Requires an exact type match, so a subclass or other envelope is rejected with
            // InvalidTypeException.
            if (copy.GetType() != GetType())
                throw new InvalidTypeException(StringResource.InvalidEnvelopType);

            // Replaces _data with a new IQData built from the source's data, rather than assigning
            // the source's reference.
            _data = new IQData(((Envelope_CustomIQ)copy)._data);
            SetDirty();
        }

        /// <summary>
        /// Clone a copy of the envelope.
        /// </summary>
        /// <returns>The result instance.</returns>
        public override Envelope Clone()
        {
            // Starts from the default constructor's data, which Copy then overwrites.
            Envelope_CustomIQ result = new Envelope_CustomIQ();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Accesses the object target for comparison.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public override bool IsEqualTo(Envelope target)
        {
            // The cast below needs target to be an Envelope_CustomIQ; any other type reaching it
            // throws InvalidCastException.
            if (!base.IsEqualTo(target))
                return false;

            if (!this.Data.IsEqualTo(((Envelope_CustomIQ)target)._data))
                return false;

            return true;
        }

        /// <summary>
        /// Get the result IQ sequence given a sampling rate.
        /// </summary>
        /// <param name="samplingRateHz">The sampling rate.</param>
        /// <param name="errorSec">The error of the length in second.</param>
        /// <returns>The result IQ sequence.</returns>
        public override IQData GetProfile(double samplingRateHz, out double errorSec)
        {
            if (_data == null)
                throw new InvalidParameterException(StringResource.EmptyIQ);

            // No resampling is done. The requested rate must equal the stored rate exactly, as a
            // double comparison.
            if (samplingRateHz != Data.SamplingRateHz)
                throw new InvalidParameterException(StringResource.CustomIQSamplingRateNotMatch);

            // The stored samples are returned at their own length, so there is no length error.
            errorSec = 0;

            double max = ArrayMath.Max(_data.Magnitude);
            // A peak at or below 1e-15 would blow up the division, so an all-zero sequence of the
            // same length is returned instead.
            if (System.Math.Abs(max) <= 1e-15)
                return new IQData(new double[_data.Length], new double[_data.Length], SamplingRateHz);

            double[] I = ArrayMath.Devide(_data.I, max);
            double[] Q = ArrayMath.Devide(_data.Q, max);

            return new IQData(I, Q, SamplingRateHz);
        }

        /// <summary>
        /// Get the full width of this envelope.
        /// </summary>
        public override double FullWidthSec
        {
            get
            {
                if (_data == null)
                    return 0;
                // Width comes from the stored samples, not from rise, plateau or fall times.
                return Data.Length_Sec;
            }
        }

        #region non-supported item

        /// <summary>
        /// The getter will natually return zero, while the setter will have no effect.
        /// </summary>
        public override double RiseTimeSec
        {
            // Rise and fall times have no meaning for an arbitrary IQ sequence, so this reports 0
            // and ignores writes.
            get { return 0; }
            set { }
        }

        /// <summary>
        /// The getter will natually return zero, while the setter will have no effect.
        /// </summary>
        public override double FallTimeSec
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// The getter returns the full width, while the setter will have no effect.
        /// </summary>
        public override double WidthTimeAt100_Sec
        {
            // The whole sequence counts as the 100% width.
            get { return FullWidthSec; }
            set { }
        }
        #endregion

        /// <summary>
        /// Gets the width time at 6dB of the magnitude.
        /// </summary>
        public override double WidthTimeAt6DB_Sec
        {
            // The 6 dB width is not measured from the magnitude; it reports the full width.
            get { return FullWidthSec; }
        }

        private IQData _data;
    }
}
