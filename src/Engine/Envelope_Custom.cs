using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// The custom envelope via an IQ sequence.
    /// </summary>
    [Serializable]
    public class Envelope_Custom : Envelope, ISerializable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Envelope_Custom()
            :
            base()
        {
            // The array is empty rather than null, so FullWidthSec is 0 and the profile has no
            // samples.
            _data = new double[0];
        }

        /// <summary>
        /// Constructor, using an existing instance.
        /// </summary>
        /// <param name="copy">The existing instance to copy from.</param>
        public Envelope_Custom(Envelope copy) : base(copy) { }

        /// <summary>
        /// Constructor the sizing.
        /// </summary>
        /// <param name="size">The data size.</param>
        public Envelope_Custom(int size, double samplingRate)
            :
            base()
        {
            // Zero is a valid size and gives an empty profile.
            if (size < 0)
                throw new InvalidParameterException(StringResource.SizeLargerThan0);

            _data = new double[size];
            // The setter validates the rate and throws InvalidParameterException if it is out of
            // range.
            this.SamplingRateHz = samplingRate;
        }


        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Envelope_Custom(SerializationInfo info, StreamingContext context)
            :
            base()
        {
            // The SamplingRateHz setter validates and may throw. Any failure goes to the catch,
            // which discards the data as well, so a half-loaded state is never kept.
            try
            {
                _data = (double[])info.GetValue("Data", typeof(double[]));
                this.SamplingRateHz = (double)info.GetValue("Sampling Rate", typeof(double));
            }
            catch (Exception)
            {
                _data = new double[0];
                // The field is written directly, skipping validation and the dirty mark. 1e+08
                // matches the field's default.
                _samplingRateHz = 1e+08;
            }
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the names read in the deserialization constructor.
            info.AddValue("Data", _data);
            info.AddValue("Sampling Rate", this.SamplingRateHz);
        }

        #endregion

        /// <summary>
        /// Gets the length.
        /// </summary>
        public int DataLength
        {
            get
            {
                if (_data == null)
                    return 0;

                return _data.Length;
            }
        }


        /// <summary>
        /// Gets the I data.
        /// </summary>
        /// <returns>The I sequence.</returns>
        public double[] GetDataClone()
        {
            // A copy is returned, so edits to it neither reach this envelope nor mark it dirty.
            return _data.Clone() as double[];
        }

        /// <summary>
        /// Gets the data at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <returns>The I double value.</returns>
        public double GetDataAt(int index)
        {
            // The index is not checked here; an out-of-range index throws IndexOutOfRangeException
            // from the array.
            return _data[index];
        }

        /// <summary>
        /// Sets the I data at an index.
        /// </summary>
        /// <param name="index">The zero based index.</param>
        /// <param name="value">The value to set.</param>
        public void SetDataAt(int index, double value)
        {
            // Writing an equal value is skipped so the envelope is not marked dirty.
            if (_data[index] == value)
                return;

            _data[index] = value;
            SetDirty();
        }

        /// <summary>
        /// Gets the Data.
        /// </summary>
        private double[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Gets or sets the sampling rate in Hz. The default is 100 Msps.
        /// </summary>
        public double SamplingRateHz
        {
            get { return _samplingRateHz; }
            set
            {
                // Validation comes before the equality check, so an out-of-range value throws even
                // if it equals the current rate.
                VerifySamplingRate(value);
                
                if (_samplingRateHz == value)
                    return;

                _samplingRateHz = value;
                SetDirty();
            }
        }

        /// <summary>
        /// Copy from another envelope of the same type.
        /// </summary>
        /// <param name="copy">The envelope to copy from.</param>
        public override void Copy(Envelope copy)
        {
            // The runtime types must match exactly, which makes the casts below valid.
            if (copy.GetType() != GetType())
                throw new InvalidTypeException(StringResource.InvalidEnvelopType);

            // The data is cloned so the instances never share an array. Copying writes the fields
            // directly: the rate is not re-validated and nothing is marked dirty.
            _data = ((Envelope_Custom)copy)._data.Clone() as double[];
            _samplingRateHz = ((Envelope_Custom)copy).SamplingRateHz;
        }

        /// <summary>
        /// Accesses the object target for comparison.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public override bool IsEqualTo(Envelope target)
        {
            if (this == target)
                return true;

            // The base check confirms the exact type, which makes the casts below valid. Rise and
            // fall are both 0 here, so in practice it compares the full widths within half a time
            // step.
            if (!base.IsEqualTo(target))
                return false;

            // The sampling rates must be exactly equal, with no tolerance.
            if (((Envelope_Custom)target).SamplingRateHz != this.SamplingRateHz)
                return false;

            if (ArrayMath.IsEqual(((Envelope_Custom)target).Data, this.Data))
                return true;

            return false;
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
                throw new InvalidParameterException(StringResource.EmptyProfile);

            // The stored samples are never resampled, so the requested rate must exactly equal the
            // stored one. errorSec is 0 because the length is fixed by the data.
            if (samplingRateHz != this.SamplingRateHz)
                throw new InvalidParameterException(StringResource.CustomProfileSamplingRateNotMatch);

            errorSec = 0;
            return GetProfile();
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
                // For example, 1000 samples at 1e8 Hz give 1e-5 s.
                return Data.Length / SamplingRateHz;
            }
        }

        #region non-supported item

        /// <summary>
        /// The getter will natually return zero, while the setter will have no effect.
        /// </summary>
        public override double RiseTimeSec
        {
            // The shape comes only from the data. Rise and fall are always 0, and assignments are
            // ignored.
            get { return 0;}
            set {  }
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
            // The width is tied to the data length. The setter ignores input, so width jitter
            // never changes this envelope.
            get { return FullWidthSec; }
            set { }
        }
        #endregion

        /// <summary>
        /// Gets the width time at 6dB of the magnitude.
        /// </summary>
        public override double WidthTimeAt6DB_Sec
        {
            // For this envelope the 6 dB width equals the full width.
            get { return WidthTimeAt100_Sec; }
        }

        /// <summary>
        /// Clone a copy of the envelope.
        /// </summary>
        /// <returns>The result instance.</returns>
        public override Envelope Clone()
        {
            // The default constructor provides an empty array, which Copy replaces with a clone of
            // this one's data.
            Envelope_Custom result = new Envelope_Custom();
            result.Copy(this);
            return result;
        }


        /// <summary>
        /// Resize the profile.
        /// </summary>
        /// <param name="size">The new size. New extra data will be filled with Zero.</param>
        public void Resize(int size)
        {
            if (size < 0)
                throw new InvalidParameterException(StringResource.SizeLargerThan0);

            // A new zeroed array replaces the old one, so no existing sample is kept.
            _data = new double[size];
            SetDirty();
        }

        /// <summary>
        /// Get the result IQ sequence.
        /// </summary>
        /// <returns></returns>
        protected IQData GetProfile()
        {
            if (_data == null)
                throw new InvalidParameterException(StringResource.EmptyProfile);

            double max = ArrayMath.Max(_data);

            double[] profile = null;

            // A maximum within 1e-15 of zero gives an all-zero profile of the same length instead
            // of dividing by almost nothing.
            if (System.Math.Abs(max) > 1e-15)
            {
                profile = ArrayMath.Devide(_data, max * System.Math.Sqrt(2));
            }
            else
            {
                profile = new double[_data.Length];
            }

            return new IQData(profile, profile, SamplingRateHz);
        }

        /// <summary>
        /// Get the result IQ sequence.
        /// </summary>
        /// <param name="dataSource">The input IQ sequence.</param>
        /// <param name="start">The start point for abstraction.</param>
        /// <returns>The result IQ sequence.</returns>
        protected IQData GetProfile(IQData dataSource, int start)
        {
            if (_data == null)
                throw new InvalidParameterException(StringResource.EmptyProfile);

            double max = ArrayMath.Max(_data);

            double[] profile = null;

            // This uses the same normalisation and zero threshold as the parameterless overload.
            if (Math.Abs(max) > 1e-15)
            {
                profile = ArrayMath.Devide(_data, max * Math.Sqrt(2));
            }
            else
            {
                profile = new double[_data.Length];
            }

            return new IQData(profile, profile, SamplingRateHz);
        }

        /// <summary>
        /// Set the data profile.
        /// </summary>
        /// <param name="data">Arbitrarily-used profile.</param>
        public void SetData(double[] data)
        {
            // The input is cloned, so later changes to the caller's array do not reach the
            // envelope. The rate is unchanged, so FullWidthSec follows the new length.
            _data = data.Clone() as double[];
            SetDirty();
        }

        private double[] _data;

        /// <summary>
        /// The default is 100 Msps. Copy and the deserialization constructor overwrite it.
        /// </summary>
        private double _samplingRateHz = 1e+08;

    }
}
