using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// The standard envelope.
    /// </summary>
    [Serializable]
    public abstract class Envelope_Std : Envelope, ISerializable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Envelope_Std() : base() { }

        /// <summary>
        /// Constructor, using an existing instance.
        /// </summary>
        /// <param name="copy">The existing instance to copy from.</param>
        public Envelope_Std(Envelope copy) : base(copy) { }

        #region Serialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Envelope_Std(SerializationInfo info, StreamingContext context)
        {
            // Any failure, such as a missing key, a wrong type or values that Validate rejects,
            // falls back to defaults instead of failing deserialization.
            try
            {
                _riseTimeSec = (double)info.GetValue("Rise Time", typeof(double));
                _fallTimeSec = (double)info.GetValue("Fall Time", typeof(double));
                _widthSec = (double)info.GetValue("Width", typeof(double));

                Validate(_riseTimeSec, _fallTimeSec, _widthSec);
            }
            catch (Exception)
            {
                // All three fields are reset, since earlier reads may already have been assigned.
                // The fallback rise and fall are 0, not the 3e-08 field defaults.
                _riseTimeSec = 0;
                _fallTimeSec = 0;
                _widthSec = 1e-06;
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
            info.AddValue("Rise Time", _riseTimeSec);
            info.AddValue("Fall Time", _fallTimeSec);
            info.AddValue("Width", _widthSec);
        }

        #endregion


        /// <summary>
        /// Get the full width of this envelope.
        /// </summary>
        public override double FullWidthSec
        {
            // With the defaults this is 3e-08 + 3e-08 + 1e-06 = 1.06e-06 s.
            get { return _riseTimeSec + _fallTimeSec + _widthSec; }
        }

        /// <summary>
        /// Gets the width time at 6dB of the magnitude.
        /// </summary>
        public override double WidthTimeAt6DB_Sec
        {
            // Counts half of each edge plus the flat top. With the defaults this is 1.5e-08 +
            // 1.5e-08 + 1e-06 = 1.03e-06 s.
            get { return _riseTimeSec / 2 + _fallTimeSec / 2 + _widthSec; }
        }

        /// <summary>
        /// Gets or sets the rise time in second.
        /// </summary>
        public override double RiseTimeSec
        {
            get { return _riseTimeSec; }
            set
            {
                // The whole combination is validated before assignment, so a rejected value leaves
                // the envelope unchanged. The envelope is marked dirty only on an actual change.
                Validate(value, this.FallTimeSec, this.WidthTimeAt100_Sec);
                if (_riseTimeSec != value)
                {
                    this.SetDirty();
                    _riseTimeSec = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the fall time in second.
        /// </summary>
        public override double FallTimeSec
        {
            get { return _fallTimeSec; }
            set
            {
                Validate(this.RiseTimeSec, value, this.WidthTimeAt100_Sec);
                if (_fallTimeSec != value)
                {
                    this.SetDirty();
                    _fallTimeSec = value;
                }
            }
        }

        /// <summary>
        /// Gets the width time at 100% level of the magnitude.
        /// </summary>
        public override double WidthTimeAt100_Sec
        {
            get { return _widthSec; }
            set
            {
                Validate(this.RiseTimeSec, this.FallTimeSec, value);

                if (_widthSec != value)
                {
                    this.SetDirty();
                    _widthSec = value;
                }
            }
        }

        /// <summary>
        /// Copy from another envelope of the same type.
        /// </summary>
        /// <param name="copy">The envelope to copy from.</param>
        public override void Copy(Envelope copy)
        {
            // Requires an exact runtime type match, not assignability. The source's values are
            // copied without Validate.
            if (GetType() != copy.GetType())
                throw new InvalidTypeException(StringResource.InvalidEnvelopType);

            _riseTimeSec = ((Envelope_Std)copy)._riseTimeSec;
            _fallTimeSec = ((Envelope_Std)copy)._fallTimeSec;
            _widthSec    = ((Envelope_Std)copy)._widthSec;

            // Marks the envelope dirty even when the copied values equal the current ones.
            SetDirty();
        }

        /// <summary>
        /// Set the profile parameters.
        /// </summary>
        /// <param name="riseTimeSec">The rise time in second.</param>
        /// <param name="fallTimeSec">The fall time in second.</param>
        /// <param name="widthTimeSec">The width time at 100% level in second.</param>
        public virtual void SetProfileParams(double riseTimeSec, double fallTimeSec, double widthTimeSec)
        {
            // All three values are checked before any is assigned, so a rejected set leaves the
            // old profile intact. The envelope is marked dirty even if nothing changed.
            Validate(riseTimeSec, fallTimeSec, widthTimeSec);

            _fallTimeSec = fallTimeSec;
            _riseTimeSec = riseTimeSec;
            _widthSec = widthTimeSec;

            SetDirty();
        }


        /// <summary>
        /// Gets the data amplitude.
        /// </summary>
        protected double Amplitude
        {
            get { return _amplitude; }
        }

        private double _riseTimeSec = 3e-08;
        private double _fallTimeSec = 3e-08;
        private double _widthSec = 1e-06;

        /// <summary>
        /// Shared by every instance: √2/2 ≈ 0.7071.
        /// </summary>
        private static double _amplitude = (System.Math.Sqrt(2) / 2);
    }
}
