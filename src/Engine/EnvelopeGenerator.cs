using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
    /// <summary>
    /// Generator for the envelope. To generator an envlope, use CreateEnvelope() with the template to fill the details.
    /// </summary>
    [Serializable]
    public abstract class EnvelopeGenerator :PBPersist, ISerializable
    {
        /// <summary>
        /// Default coonstructor.
        /// </summary>
        public EnvelopeGenerator()
        {
            // The jitter is always created, so the jitter properties never see null. This
            // constructor leaves _template unset.
            _timeJitter = new TimeJitter();
        }

        /// <summary>
        /// Constructor with the template.
        /// </summary>
        /// <param name="template"></param>
        public EnvelopeGenerator(Envelope template)
        {
            // The template is stored by reference, not cloned, so later changes to the caller's
            // envelope show through this generator.
            _template = template;
            _timeJitter = new TimeJitter();
        }

        #region Cloning Support
        /// <summary>
        /// Clone a copy of the generator.
        /// </summary>
        /// <returns>The result instance.</returns>
        public abstract EnvelopeGenerator Clone();

        /// <summary>
        /// Create a compatible template.
        /// </summary>
        /// <returns>A compatible template.</returns>
        protected abstract Envelope CreateTemplate();

        /// <summary>
        /// Create an envelope instance.
        /// </summary>
        /// <returns>An envelope instance.</returns>
        protected abstract Envelope GetNewEnvelopeInstance();

        #endregion

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public EnvelopeGenerator(SerializationInfo info, StreamingContext context)
        {
            // Both values are read inside one try. If Template fails, both fall back to defaults.
            // If only Jitter fails, the loaded template is kept and the jitter is reset.
            try
            {
                _template = (Envelope)info.GetValue("Template", typeof(Envelope));
                _timeJitter = (TimeJitter)info.GetValue("Jitter", typeof(TimeJitter));
            }
            catch (Exception )
            {
                // CreateTemplate is a virtual call made from the base constructor, so the derived
                // override runs before the derived constructor body.
                if (_template == null)
                    _template = CreateTemplate();
                _timeJitter = new TimeJitter();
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
            info.AddValue("Jitter", _timeJitter);
            info.AddValue("Template", _template);
        }

        #endregion


        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <returns>New instance.</returns>
        public virtual Envelope CreateEnvelope()
        {
            // The derived classes build this instance as a copy of the template, so the jitter
            // below changes the copy and never the template.
            Envelope envelope = GetNewEnvelopeInstance();

            // When the type is None, no jitter sample is drawn.
            if (this.WidthJitterType != MireRia.JitterType.None)
            {
                ApplyWidthJitter(ref envelope);
            }

            return envelope;
        }

        #region Time jitter

        /// <summary>
        /// Gets or sets the width noise type.
        /// </summary>
        public MireRia.JitterType WidthJitterType
        {
            get { return EnumConverters.ToAPI(_timeJitter.NoiseType); }
            set
            {
                // The comparison is done in engine form so that assigning the current value does
                // not mark the generator dirty.
                if (_timeJitter.NoiseType == EnumConverters.ToEngine(value))
                    return;
                
                _timeJitter.NoiseType = EnumConverters.ToEngine(value);
                SetDirty();
            }
        }

        /// <summary>
        /// Gets or sets the width noise standard deviation in second.
        /// </summary>
        public double WidthJitterDevSec
        {
            get { return _timeJitter.DeviationSec; }
            set
            {
                // The valid range is 0 to PulseDim_Max inclusive. It is checked before the
                // equality test, so an out-of-range value throws even if it equals the current
                // one.
                if (value > HWLimit.PulseDim_Max || value < 0)
                    throw new InvalidParameterException(StringResource.GetWJitterOutofRangeStr(HWLimit.PulseDim_Max));

                if (_timeJitter.DeviationSec == value)
                    return;
                
                _timeJitter.DeviationSec = value;
                SetDirty();
            }
        }
        #endregion

        #region Page Pubilc Property
        /// <summary>
        /// Gets the template.
        /// </summary>
        public Envelope Template
        {
            get { return _template; }
        }

        /// <summary>
        /// Gets the full width in second, which is the estimated full width >= the requested.
        /// </summary>
        public double EstFullWidth_Second
        {
            get
            {
                return _template.FullWidthSec;
            }
        }

        /// <summary>
        /// 6dB width estimation. 6dB is the width of the magnitude at half of the max level.
        /// </summary>
        public double Est6DBWidth_Second
        {
            get { return _template.WidthTimeAt6DB_Sec; }
        }

        /// <summary>
        /// Gets the rise time from 0% - 100%.
        /// </summary>
        public double From0To100
        {
            get
            {
                return this.Template.RiseTimeSec;
            }
        }

        /// <summary>
        /// Gets the fall time from 100% to 0%.
        /// </summary>
        public double From100To0
        {
            get
            {
                return this.Template.FallTimeSec;
            }
        }

        /// <summary>
        /// Gets the width from 100% to 100%.
        /// </summary>
        public double From100To100
        {
            get
            {
                return this.Template.WidthTimeAt100_Sec;
            }
        }

        #endregion

        /// <summary>
        /// Copy from another generator of the same type.
        /// </summary>
        /// <param name="copy">The generator to copy from.</param>
        protected void Copy(EnvelopeGenerator copy)
        {
            // The runtime types must match exactly, not just share a base type.
            if (GetType() != copy.GetType())
                throw new InvalidTypeException(StringResource.InvalidEnvelopGeneratorType);

            // _timeJitter is readonly, so its state is copied into the existing instance rather
            // than replaced.
            _timeJitter.Copy(copy._timeJitter);
            // The template is cloned so the two generators never share one envelope.
            _template = copy._template.Clone();
        }


        /// <summary>
        /// Get the next width value with the noise dev.
        /// </summary>
        /// <returns>The next width value with dev.</returns>
        protected double GetNextWidthJitterValueSec()
        {
            return _timeJitter.GetNextValueSec();
        }

        /// <summary>
        /// The ref is never reassigned; the envelope is changed in place.
        /// </summary>
        protected void ApplyWidthJitter(ref Envelope envelope)
        {
            double noiseOffset = GetNextWidthJitterValueSec();

            // The width is clamped at zero. For example, a width of 2e-6 s with an offset of -3e-6
            // s becomes 0 rather than -1e-6 s. Envelopes whose width setter ignores input are left
            // unchanged either way.
            if (noiseOffset + envelope.WidthTimeAt100_Sec < 0)
            {
                envelope.WidthTimeAt100_Sec = 0;
                return;
            }

            envelope.WidthTimeAt100_Sec += noiseOffset;
        }


        /// <summary>
        /// The template is owned by the generator, so its unsaved changes count as the generator's.
        /// </summary>
        protected override bool IsAnyChildDirty()
        {
            if (base.IsAnyChildDirty())
                return true;

            if(this.Template.IsDirty)
                return true;

            return false;
        }

        protected override void SetAllChildClean()
        {
            base.SetAllChildClean();
            // The base children are cleaned first, then the template.
            this.Template.CleanDirt();
        }

        private readonly TimeJitter _timeJitter;

        private Envelope _template;
    }
}
