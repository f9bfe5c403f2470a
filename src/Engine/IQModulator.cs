using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
    #region IQModulator

    public abstract class IQModulator : PBPersist
    {
        public abstract IQModulator Clone();
        protected abstract IQData Apply(IQData data);
        public IQModulator()
            : base()
        {
        }
        /// <summary>
        /// returns true when == holds or when both objects have the same runtime type. Subclasses
        /// call this first and then compare their own fields, which is why their casts of mod match
        /// the type.
        /// </summary>
        public virtual bool IsEqualTo(IQModulator mod)
        {
            if (this == mod)
                return true;
            if (GetType() != mod.GetType())
                return false;
            return true;
        }

        /// <summary>
        /// by default the transition times are ignored and the whole block goes through the
        /// protected Apply; AM_Step, FM_Chirp and FM_Step override this to shape the rise and fall.
        /// </summary>
        public virtual IQData Apply(IQData data, double onTransitTimeSec, double offTransitTimeSec)
        {
            return Apply(data);
        }

        /// <summary>
        /// turns times into sample counts as time × rate, rounded with Math.Round's default to-even
        /// midpoint rule, so 2.5 samples becomes 2. For example, with 100 samples at 1e7 Hz, an on
        /// time of 1e-6 s gives 10 samples, and an off time of 2e-5 s gives 200, which is clamped
        /// to the remaining 90.
        /// </summary>
        protected void GetValidOnOffTimeTransit(
            int totalDataSize,
            double onTransitTimeSec,
            double offTransitTimeSec,
            double sampingRateHz,
            out int onTrans,
            out int offTrans
            )
        {
            onTrans = (int)(Math.Round(onTransitTimeSec * sampingRateHz));
            offTrans = (int)(Math.Round(offTransitTimeSec * sampingRateHz));

            // the on count is clamped first and the off count gets only what is left, so for
            // non-negative times on + off never exceeds totalDataSize.
            onTrans = Math.Min(totalDataSize, onTrans);
            int dataRemain = totalDataSize - onTrans;
            offTrans = Math.Min(dataRemain, offTrans);
        }
    }
    #endregion

    #region IQModulator_AM
    /// <summary>
    /// ScaleType tells the constructors and setters whether the numbers they receive are linear
    /// factors or decibels.
    /// </summary>
    public abstract class IQModulator_AM : IQModulator
    {
        public enum ScaleType
        {
            dB = 0,
            Linear
        }
        public IQModulator_AM() : base()
        {
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            return base.IsEqualTo(mod);
        }
    }
    #endregion

    #region IQModulator_AM_Scale
    /// <summary>
    /// applies one constant linear gain to every sample of the block.
    /// </summary>
    [Serializable]
    public class IQModulator_AM_Scale : IQModulator_AM, ISerializable
    {
        double _scale;

        public IQModulator_AM_Scale()
            : base()
        {
            // the default of 1 leaves samples unchanged; it is set through the property so that it
            // is validated and marks the object dirty.
            LinearScale = 1.0;
        }

        public IQModulator_AM_Scale(double scale, IQModulator_AM.ScaleType scaleType)
            : base()
        {
            // the dB path goes through ScaleDBPower, the 20·log10 convention, so -6.02 dB becomes
            // a factor of about 0.5.
            if (scaleType == ScaleType.Linear)
                LinearScale = scale;
            else
                ScaleDBPower = scale;
        }

        /// <summary>
        /// a missing key or a stored value that the setter rejects (zero or below) both fall back
        /// to a scale of 1.
        /// </summary>
        public IQModulator_AM_Scale(SerializationInfo info, StreamingContext context)
        {
            try
            {
                LinearScale = info.GetDouble("Linear Scale");
            }
            catch
            {
                LinearScale = 1;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Linear Scale", _scale);
        }


        /// <summary>
        /// rejects zero and negative factors with InvalidParameterException; assigning the current
        /// value returns early without calling SetDirty.
        /// </summary>
        public double LinearScale
        {
            get
            {
                return _scale;
            }
            set
            {
                if (value <= 0)
                    throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.AMLinearScaleGreaterThan0);

                if (value == _scale)
                    return;
                _scale = value;
                SetDirty();
            }
        }

        /// <summary>
        /// reads and writes the scale as 20·log10, e.g. a factor of 2 gives about 6.02. The setter
        /// goes through LinearScale, and 10^(x/20) is positive for any finite x, so every finite dB
        /// value passes validation.
        /// </summary>
        public double ScaleDBPower
        {
            get
            {
                return 20 * Math.Log10(LinearScale);
            }

            set
            {
                if (value == ScaleDBPower)
                    return;

                LinearScale = Math.Pow(10, value / 20);
                SetDirty();
            }
        }

        /// <summary>
        /// uses the 10·log10 convention instead, e.g. a factor of 2 gives about 3.01 and 10 gives
        /// 10.
        /// </summary>
        public double ScaleDBAmplitude
        {
            get
            {
                return 10 * Math.Log10(LinearScale);
            }

            set
            {
                if (value == ScaleDBAmplitude)
                    return;

                LinearScale = Math.Pow(10, value / 10);
                SetDirty();
            }

        }


        /// <summary>
        /// passes the raw linear value so the copy does not go through a dB conversion that could
        /// round it.
        /// </summary>
        public override IQModulator Clone()
        {
            return new IQModulator_AM_Scale(this._scale, ScaleType.Linear);
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            // the cast matches because base.IsEqualTo already required the same runtime type.
            if (((IQModulator_AM_Scale)mod).LinearScale != LinearScale)
                return false;

            return true;

        }

        protected override IQData Apply(IQData data)
        {
            IQData retVal = new IQData(data);
            ArrayMath.Multiply(retVal.I, LinearScale).CopyTo(retVal.I, 0);
            ArrayMath.Multiply(retVal.Q, LinearScale).CopyTo(retVal.Q, 0);
            return retVal;
        }
    }
    #endregion

    #region IQModulator_AM_Step
    /// <summary>
    /// applies a piecewise-constant gain over time: _scales[i] is a linear factor that lasts
    /// _periodSec[i] seconds, and the two arrays pair by index.
    /// </summary>
    [Serializable]
    public class IQModulator_AM_Step : IQModulator_AM, ISerializable
    {
        public double[] _scales;
        public double[] _periodSec;
        public IQModulator_AM_Step()
            : base()
        {
            _scales = new double[0];
            _periodSec = new double[0];
        }

        public IQModulator_AM_Step(double[] scales, double[] period, IQModulator_AM.ScaleType scaleType)
            : base()
        {
            SetAMSteps(scales, period, scaleType);
        }

        /// <summary>
        /// checks the stored arrays as linear scales; any read or validation failure leaves both
        /// arrays empty, and Apply then returns the data unscaled.
        /// </summary>
        public IQModulator_AM_Step(SerializationInfo info, StreamingContext context)
        {
            try
            {
                _scales = (double[])info.GetValue("Linear Scale", typeof(double[]));
                _periodSec = (double[])info.GetValue("Period", typeof(double[]));
                verifyScaleAndPeriod(_scales, _periodSec, ScaleType.Linear);
            }
            catch
            {
                _scales = new double[0];
                _periodSec = new double[0];
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Linear Scale", _scales);
            info.AddValue("Period", _periodSec);
        }

        /// <summary>
        /// returns 0 if _scales is null instead of throwing.
        /// </summary>
        public int NSteps
        {
            get
            {
                if (_scales != null)
                    return _scales.Length;
                else
                    return 0;
            }
        }

        /// <summary>
        /// the clones are copies, so changing them does not alter this modulator or mark it dirty.
        /// </summary>
        public double[] GetPeriodSecClone()
        {
            return _periodSec.Clone() as double[];
        }
        public double[] GetLinearScaleClone()
        {
            return _scales.Clone() as double[];
        }
        public double GetPeriodSecAt(int index)
        {
            return _periodSec[index];
        }
        public double GetLinearScalesAt(int index)
        {
            return _scales[index];
        }
        /// <summary>
        /// these index setters skip the validation that SetAMSteps does. An index out of range
        /// throws, and an unchanged value does not mark the object dirty.
        /// </summary>
        public void SetPeriodSecAt(int index, double value)
        {
            if (_periodSec[index] == value)
                return;
            _periodSec[index] = value;
            SetDirty();
        }
        public void SetLinearScalesAt(int index, double value)
        {
            if (_scales[index] == value)
                return;
            _scales[index] = value;
            SetDirty();
        }

        /// <summary>
        /// uses the 10·log10 convention, so 3 becomes about 1.995; it is not the 20·log10
        /// convention of ScaleDBPower on the single-scale class.
        /// </summary>
        public void SetDBScaleAt(int index, double Value)
        {
            if (LinearScales[index] == Math.Pow(10, Value / 10))
                return;

            LinearScales[index] = Math.Pow(10, Value / 10);
            SetDirty();
        }

        /// <summary>
        /// returns -9999 instead of taking the log of a zero or negative scale.
        /// </summary>
        public double GetDBScaleAt(int index)
        {
            if (LinearScales[index] <= 0)
                return -9999;

            return 10 * Math.Log10(LinearScales[index]);
        }

        /// <summary>
        /// if either array is null the call returns without changing anything. Validation runs
        /// before any field is assigned, so a call that throws keeps the previous steps.
        /// </summary>
        public void SetAMSteps(double[] scales, double[] period, IQModulator_AM.ScaleType scaleType)
        {
            if (scales == null || period == null)
                return;
            verifyScaleAndPeriod(scales, period, scaleType);

            if (scaleType == ScaleType.Linear)
                SetAMSteps_Linear(scales, period);
            else
                SetAMSteps_DB(scales, period);
        }

        public override IQModulator Clone()
        {
            return new IQModulator_AM_Step((double[])_scales.Clone(), (double[])_periodSec.Clone(), ScaleType.Linear);
        }

        /// <summary>
        /// the first onTrans samples are scaled by the first factor. The remaining samples go
        /// through the stepped Apply, so the step periods are timed from the end of the rise, not
        /// from sample 0. For example, with a 10-sample rise and a first period of 20 samples, the
        /// first factor covers samples 0 to 29.
        /// </summary>
        public override IQData Apply(IQData data, double onTransitTimeSec, double offTransitTimeSec)
        {
            IQData retVal = new IQData(data.I, data.Q, data.SamplingRateHz);
            int onTrans;
            int offTrans;
            GetValidOnOffTimeTransit(retVal.Length, onTransitTimeSec, offTransitTimeSec, data.SamplingRateHz, out onTrans, out offTrans);
            // with no steps, a copy of the data is returned unchanged; this check comes after the
            // transition counts have been computed.
            if (NSteps <= 0)
                return retVal;

            if (onTrans == 0)
            {
                retVal = Apply(retVal);
                return retVal;
            }

            int startIndex = 0;
            int endIndex = onTrans;

            ArrayMath.Multiply(retVal.I, startIndex, (endIndex - startIndex), LinearScales[0]).CopyTo(retVal.I, 0);
            ArrayMath.Multiply(retVal.Q, startIndex, (endIndex - startIndex), LinearScales[0]).CopyTo(retVal.Q, 0);

            // takes the samples from endIndex to the end, runs the stepped Apply on them and
            // writes the result back at endIndex.
            IQData newData = retVal.GetIQData(endIndex, retVal.Length - endIndex);
            newData = Apply(newData);
            retVal.PutIQData(newData, endIndex);

            return retVal;
        }

        /// <summary>
        /// after the type check, compares the scale array lengths and then the scale and period at
        /// each index.
        /// </summary>
        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            IQModulator_AM_Step m = ((IQModulator_AM_Step)mod);

            if (m.LinearScales.Length != LinearScales.Length)
                return false;

            for (int i = 0; i < LinearScales.Length; i++)
            {
                if (m.LinearScales[i] != LinearScales[i])
                    return false;
                if (m.Periods_Sec[i] != Periods_Sec[i])
                    return false;
            }
            return true;

        }

        /// <summary>
        /// walks the periods from sample 0. Each segment is round(rate × period) samples long and
        /// is multiplied by its own factor. For example, at 1e6 Hz with periods of 2 µs and 3 µs
        /// and factors a and b on 10 samples, samples 0–1 get a, 2–4 get b, and 5–9 also get b
        /// because the periods ran out first.
        /// </summary>
        protected override IQData Apply(IQData data)
        {
            IQData retVal = new IQData(data);

            if (Periods_Sec.Length <= 0)
                return retVal;

            int startIndex = 0;
            int endIndex = (int)Math.Round(data.SamplingRateHz * Periods_Sec[0]) + startIndex;
            bool terminateLoop = false;

            for (int i = 0; i < Periods_Sec.Length; i++)
            {
                endIndex = startIndex + (int)Math.Round(retVal.SamplingRateHz * Periods_Sec[i]);

                // a segment that lies fully inside the block is scaled as is; a segment that
                // reaches or passes the end is cut at Length. A zero period gives an empty
                // segment.
                if (startIndex < retVal.Length && endIndex < retVal.Length)
                {
                    ArrayMath.Multiply(retVal.I, startIndex, (endIndex - startIndex), LinearScales[i]).CopyTo(retVal.I, startIndex);
                    ArrayMath.Multiply(retVal.Q, startIndex, (endIndex - startIndex), LinearScales[i]).CopyTo(retVal.Q, startIndex);
                }
                else if (startIndex < retVal.Length)
                {
                    ArrayMath.Multiply(retVal.I, startIndex, (retVal.Length - startIndex), LinearScales[i]).CopyTo(retVal.I, startIndex);
                    ArrayMath.Multiply(retVal.Q, startIndex, (retVal.Length - startIndex), LinearScales[i]).CopyTo(retVal.Q, startIndex);
                }

                startIndex = endIndex;
                // once the end is reached, the loop stops early and the tail step below is
                // skipped.
                if (startIndex >= retVal.Length)
                {
                    terminateLoop = true;
                    break;
                }
            }

            // when the periods add up to less than the block, the rest of the samples keep the
            // last factor.
            if (!terminateLoop)
            {
                int index = LinearScales.Length - 1;
                ArrayMath.Multiply(retVal.I, startIndex, (retVal.Length - startIndex), LinearScales[index]).CopyTo(retVal.I, startIndex);
                ArrayMath.Multiply(retVal.Q, startIndex, (retVal.Length - startIndex), LinearScales[index]).CopyTo(retVal.Q, startIndex);
            }

            return retVal;
        }

        private double[] LinearScales
        {
            get
            {
                return _scales;
            }
        }
        private double[] Periods_Sec
        {
            get
            {
                return _periodSec;
            }
        }

        /// <summary>
        /// stores copies, so the caller changing its own arrays later does not affect this
        /// modulator.
        /// </summary>
        private void SetAMSteps_Linear(double[] scales, double[] period)
        {
            _scales = (double[])scales.Clone();
            _periodSec = (double[])period.Clone();
            SetDirty();

        }

        /// <summary>
        /// dB values use the 10·log10 convention, so -10 dB becomes 0.1; the result is always
        /// positive, which is why no linear check is needed.
        /// </summary>
        private void SetAMSteps_DB(double[] scales, double[] period)
        {
            _scales = ArrayMath.ConvertToLinearScaleFromDB(scales);
            _periodSec = (double[])period.Clone();
            SetDirty();
        }

        /// <summary>
        /// checks scales only when they are linear; then the array lengths must match and every
        /// period must be at least 0. A period of zero is allowed.
        /// </summary>
        private void verifyScaleAndPeriod(double[] scales, double[] period, ScaleType scaleType)
        {
            if (scaleType == ScaleType.Linear)
                verifyLinearScale(scales);
            if (scales.Length != period.Length)
            {
                throw new SolleTix.Engine.Exceptions.InvalidParameterException(
                    StringResource.AMStepArraySizeMismatch);
            }
            for (int i = 0; i < period.Length; i++)
            {
                if (period[i] < 0)
                {
                    throw new SolleTix.Engine.Exceptions.InvalidParameterException(
                        StringResource.StepSizeGreaterThan0);
                }
            }
        }

        private void verifyLinearScale(double[] scales)
        {
            for (int i = 0; i < scales.Length; i++)
            {
                if (scales[i] < 0)
                {
                    throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.AMLinearScaleGreaterThan0);
                }

                // the bounds 1e-30 and 1e30 are 10^(x/10) for x = -300 and 300, the AM step limits
                // shown in the message; a scale of 0 fails here.
                if (scales[i] < 1e-30 || scales[i] > 1e30)
                {
                    throw new SolleTix.Engine.Exceptions.InvalidParameterException(
                        StringResource.GetAMStepAmpOutofRangeStr(
                        HWLimit.AMStepAmplitude_Min,
                        HWLimit.AMStepAmplitude_Max));
                }
            }
        }
    }
    #endregion

    #region IQModulator_FM
    /// <summary>
    /// holds the rotation helpers that shift a signal's frequency by multiplying each sample by
    /// e^(jθ).
    /// </summary>
    public abstract class IQModulator_FM : IQModulator
    {
        public IQModulator_FM() : base()
        {
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            return base.IsEqualTo(mod);
        }

        /// <summary>
        /// rotates sample i by 2π·f·i/rate, counting time from the first sample. At 1 MHz and 4 MHz
        /// sampling, each sample advances 90°, so (1, 0) at index 1 becomes (0, 1).
        /// </summary>
        protected IQData ApplyOffset(IQData data, double offsetHz)
        {
            double w = 2 * Math.PI * offsetHz;
            IQData retVal = new IQData(data);
            for (int i = 0; i < data.Length; i++)
            {
                double t = i / data.SamplingRateHz;
                double expV = Math.Sin(w * t);
                double expI = Math.Cos(w * t);
                double I = data.I[i];
                double Q = data.Q[i];
                retVal.I[i] = I * expI - Q * expV;
                retVal.Q[i] = Q * expI + I * expV;
            }
            return retVal;
        }

        /// <summary>
        /// rotates in place only the given range, restarting time at 0 there and starting from
        /// initPhase. It writes to nextPhase the phase of the sample just after the range, so the
        /// next call carries on without a jump. For example, 1 MHz at 4 MHz over 3 samples from
        /// phase 0 gives 1.5π. initPhase is passed by value, so a caller may pass the same variable
        /// for both phases. The phase is never wrapped.
        /// </summary>
        protected void ApplyOffset(ref IQData data, int startIndex, int length, double offsetHz, double initPhase_Rad, ref double nextPhase_Rad)
        {
            double w = 2 * Math.PI * offsetHz;

            int endIndex = length + startIndex;
            int j = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                double t = j / data.SamplingRateHz;
                double expV = Math.Sin(w * t + initPhase_Rad);
                double expI = Math.Cos(w * t + initPhase_Rad);
                double I = data.I[i];
                double Q = data.Q[i];
                data.I[i] = I * expI - Q * expV;
                data.Q[i] = Q * expI + I * expV;
                j++;
            }
            nextPhase_Rad = w * (j / data.SamplingRateHz) + initPhase_Rad;
        }
    }
    #endregion

    #region IQModulator_FM_Offset
    /// <summary>
    /// shifts the whole block by one constant frequency; the setter accepts any value, including
    /// negative ones.
    /// </summary>
    [Serializable]
    public class IQModulator_FM_Offset : IQModulator_FM, ISerializable
    {
        double _offsetHz;

        public IQModulator_FM_Offset()
            : base()
        {
            _offsetHz = 0;
        }

        public IQModulator_FM_Offset(double FreqOffsetHz)
            : base()
        {
            _offsetHz = FreqOffsetHz;
        }

        public IQModulator_FM_Offset(SerializationInfo info, StreamingContext context)
        {
            try
            {
                _offsetHz = info.GetDouble("Frequency Offset");
            }
            catch
            {
                _offsetHz = 0;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Frequency Offset", _offsetHz);
        }

        public double FreqOffsetHz
        {
            get
            {
                return _offsetHz;
            }

            set
            {
                if (_offsetHz == value)
                    return;
                _offsetHz = value;
                SetDirty();
            }
        }




        public override IQModulator Clone()
        {
            return new IQModulator_FM_Offset(_offsetHz);
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            if (((IQModulator_FM_Offset)mod).FreqOffsetHz != FreqOffsetHz)
                return false;

            return true;

        }

        /// <summary>
        /// a zero offset returns a plain copy and skips the per-sample trigonometry.
        /// </summary>
        protected override IQData Apply(IQData data)
        {
            if (FreqOffsetHz == 0)
                return new IQData(data);

            return ApplyOffset(data, FreqOffsetHz);
        }
    }
    #endregion

    #region IQModulator_FM_Chirp
    /// <summary>
    /// sweeps linearly across DeviationHz, centred on 0 Hz; Direction picks whether it goes upward
    /// or downward.
    /// </summary>
    [Serializable]
    public class IQModulator_FM_Chirp : IQModulator_FM, ISerializable
    {
        double _deviationHz;
        MireRia.FMChirpDeviationType _direction;

        public IQModulator_FM_Chirp()
            : base()
        {
            _deviationHz = 0;
            _direction = MireRia.FMChirpDeviationType.Ascending;
        }

        /// <summary>
        /// the deviation goes through the property so that it is range-checked; the deserialization
        /// constructor assigns the fields directly without that check.
        /// </summary>
        public IQModulator_FM_Chirp(double deviationHz, MireRia.FMChirpDeviationType direction)
            : base()
        {
            DeviationHz = deviationHz;
            _direction = direction;
        }

        public IQModulator_FM_Chirp(SerializationInfo info, StreamingContext context)
        {
            try
            {
                _deviationHz = info.GetDouble("Deviation");
                _direction = (MireRia.FMChirpDeviationType)info.GetValue("Direction", typeof(MireRia.FMChirpDeviationType));
            }
            catch
            {
                _deviationHz = 0;
                _direction = MireRia.FMChirpDeviationType.Ascending;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Deviation", _deviationHz);
            info.AddValue("Direction", _direction);
        }

        public double DeviationHz
        {
            get
            {
                return _deviationHz;
            }

            set
            {
                // the range check runs before the equality check, so even an unchanged value must
                // lie between 0 and BasebandFreqDev_Max.
                if (value < 0 || value > HWLimit.BasebandFreqDev_Max)
                    throw new SolleTix.Engine.Exceptions.InvalidParameterException(
                        StringResource.GetChirpDevOutofRangeStr(0, HWLimit.BasebandFreqDev_Max));
                if (_deviationHz == value)
                    return;
                _deviationHz = value;
                SetDirty();
            }
        }

        public MireRia.FMChirpDeviationType Direction
        {
            get
            {
                return _direction;
            }

            set
            {
                if (_direction == value)
                    return;
                _direction = value;
                SetDirty();
            }
        }

        /// <summary>
        /// for example, a deviation of 10 MHz over 2e-6 s gives 5e6 Hz/µs; a width of 0 gives
        /// Infinity.
        /// </summary>
        public double GetChirpRateHzPeruSec(double widthSec)
        {
            return DeviationHz / (widthSec * 1e6);
        }

        /// <summary>
        /// checks only the upper bound; rates up to and including ChirpRateHzPerUSec_Max pass.
        /// </summary>
        public void VerifyChirpRate(double chirpRateHzPeruSec)
        {
            if (chirpRateHzPeruSec > HWLimit.ChirpRateHzPerUSec_Max)
                throw new SolleTix.Engine.Exceptions.InvalidParameterException(
                    StringResource.GetChirpRangeOutofRangeStr(HWLimit.ChirpRateHzPerUSec_Max));
        }

        public override IQModulator Clone()
        {
            return new IQModulator_FM_Chirp(_deviationHz, _direction);
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            IQModulator_FM_Chirp m = ((IQModulator_FM_Chirp)mod);

            if (m.DeviationHz != DeviationHz || m.Direction != Direction)
                return false;

            return true;
        }

        public override IQData Apply(IQData data, double onTransitTimeSec, double offTransitTimeSec)
        {
            int onTrans;
            int offTrans;
            GetValidOnOffTimeTransit(data.Length, onTransitTimeSec, offTransitTimeSec, data.SamplingRateHz, out onTrans, out offTrans);

            IQData retVal = new IQData(data);
            // never negative for non-negative times, because the off count is clamped to what
            // remains after the on count.
            int sweepSize = retVal.Length - onTrans - offTrans;
            // an ascending sweep starts at -deviation/2 and a descending one at +deviation/2; the
            // sweep ends at the opposite value, -startHz.
            double startHz = (Direction == MireRia.FMChirpDeviationType.Ascending) ? -DeviationHz / 2 : DeviationHz / 2;
            // for example, 10 MHz ascending over 101 samples: start -5 MHz with steps of 100 kHz,
            // so sample 100 is at +5 MHz. With 0 or 1 sweep samples the step is 0.
            double stepHz = (sweepSize > 1) ? -2 * startHz / (sweepSize - 1) : 0;

            // the rise holds the start frequency and ends at phase 0, where the sweep begins
            double phase = -2 * Math.PI * startHz * onTrans / data.SamplingRateHz;
            ApplyOffset(ref retVal, 0, onTrans, startHz, phase, ref phase);

            // each sample of the sweep is one step at its own frequency
            for (int k = 0; k < sweepSize; k++)
                ApplyOffset(ref retVal, onTrans + k, 1, startHz + stepHz * k, phase, ref phase);

            // the fall holds the end frequency
            ApplyOffset(ref retVal, onTrans + sweepSize, offTrans, -startHz, phase, ref phase);
            return retVal;
        }

        /// <summary>
        /// with no transition times the whole block sweeps.
        /// </summary>
        protected override IQData Apply(IQData data)
        {
            return Apply(data, 0, 0);
        }
    }
    #endregion

    #region IQModulator_PM_Offset
    /// <summary>
    /// rotates every sample by one fixed phase angle; any value is accepted.
    /// </summary>
    [Serializable]
    public class IQModulator_PM_Offset : IQModulator, ISerializable
    {
        double _phaseOffsetRad;

        public IQModulator_PM_Offset()
            : base()
        {
            _phaseOffsetRad = 0;
        }

        public IQModulator_PM_Offset(double phaseOffsetRad)
            : base()
        {
            _phaseOffsetRad = phaseOffsetRad;
        }

        public IQModulator_PM_Offset(SerializationInfo info, StreamingContext context)
        {
            try
            {
                _phaseOffsetRad = info.GetDouble("Phase Offset");
            }
            catch
            {
                _phaseOffsetRad = 0;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Phase Offset", _phaseOffsetRad);
        }

        public double PhaseOffsetRad
        {
            get
            {
                return _phaseOffsetRad;
            }

            set
            {
                if (_phaseOffsetRad == value)
                    return;
                _phaseOffsetRad = value;
                SetDirty();
            }
        }

        public override IQModulator Clone()
        {
            return new IQModulator_PM_Offset(_phaseOffsetRad);
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            if (((IQModulator_PM_Offset)mod).PhaseOffsetRad != PhaseOffsetRad)
                return false;

            return true;
        }

        protected override IQData Apply(IQData data)
        {
            IQData retVal = new IQData(data);
            // the angle is the same for all samples, so sin and cos are computed once; at π/2, (I,
            // Q) becomes (-Q, I).
            double expV = Math.Sin(PhaseOffsetRad);
            double expI = Math.Cos(PhaseOffsetRad);
            for (int i = 0; i < data.Length; i++)
            {
                double I = data.I[i];
                double Q = data.Q[i];
                retVal.I[i] = I * expI - Q * expV;
                retVal.Q[i] = Q * expI + I * expV;
            }
            return retVal;
        }
    }
    #endregion

    #region IQModulator_FM_Step
    /// <summary>
    /// shifts frequency in steps over time: _offSetsHz[i] lasts _periodSec[i] seconds, and the
    /// phase carries over between steps so there is no jump.
    /// </summary>
    [Serializable]
    public class IQModulator_FM_Step : IQModulator_FM, ISerializable
    {
        double[] _offSetsHz;
        double[] _periodSec;

        public IQModulator_FM_Step()
            : base()
        {
            _offSetsHz = new double[0];
            _periodSec = new double[0];
        }
        public IQModulator_FM_Step(double[] offset, double[] periodSec)
            : base()
        {
            SetFMStep(offset, periodSec);
        }
        /// <summary>
        /// goes through SetFMStep, so stored arrays are validated; any failure leaves both arrays
        /// empty.
        /// </summary>
        public IQModulator_FM_Step(SerializationInfo info, StreamingContext context)
        {
            try
            {
                double[] offset = (double[])info.GetValue("Frequency Offset", typeof(double[]));
                double[] periodSec = (double[])info.GetValue("Period", typeof(double[]));
                SetFMStep(offset, periodSec);

            }
            catch
            {
                _offSetsHz = new double[0];
                _periodSec = new double[0];
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Frequency Offset", _offSetsHz);
            info.AddValue("Period", _periodSec);
        }

        public int NStep
        {
            get
            {
                 return OffsetHz.Length;
            }
        }

        public double[] GetOffsetHzClone()
        {
            return OffsetHz.Clone() as double[];
        }
        public double[] GetOffsetPeriodSecClone()
        {
            return OffsetPeriodSec.Clone() as double[];
        }

        public override IQModulator Clone()
        {
            return new IQModulator_FM_Step((double[])_offSetsHz.Clone(), (double[])_periodSec.Clone());
        }

        public override bool IsEqualTo(IQModulator mod)
        {
            if (!base.IsEqualTo(mod))
                return false;

            IQModulator_FM_Step m = ((IQModulator_FM_Step)mod);

            if (m.OffsetHz.Length != OffsetHz.Length)
                return false;

            for (int i = 0; i < OffsetHz.Length; i++)
            {
                if (m.OffsetHz[i] != OffsetHz[i])
                    return false;
                if (m.OffsetPeriodSec[i] != OffsetPeriodSec[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// the rise holds the first offset, and the remaining samples run through the stepped
        /// Apply, whose periods are timed from the end of the rise. The off count is computed here
        /// but the fall does not use it.
        /// </summary>
        public override IQData Apply(IQData data, double onTransitTimeSec, double offTransitTimeSec)
        {
            int onTrans;
            int offTrans;
            GetValidOnOffTimeTransit(data.Length, onTransitTimeSec, offTransitTimeSec, data.SamplingRateHz, out onTrans, out offTrans);

            IQData retVal = new IQData(data.I, data.Q, data.SamplingRateHz);
            if (NStep <= 0)
                return retVal;

            if (onTrans == 0)
            {
                return Apply(retVal);
            }

            // chosen so the phase comes out at exactly 0 at the end of the rise, which is where
            // the stepped Apply starts. For example, 1 MHz at 4 MHz over 4 rise samples starts at
            // -2π.
            double initPhase = -2 * Math.PI * OffsetHz[0] * onTrans / data.SamplingRateHz;
            double nextPhase = initPhase;
            ApplyOffset(ref retVal, 0, onTrans, OffsetHz[0], initPhase, ref nextPhase);
            
            IQData newData = retVal.GetIQData(onTrans, retVal.Length - onTrans);
            newData = Apply(newData);
            retVal.PutIQData(newData, onTrans);

            return retVal;
        }

        /// <summary>
        /// validation comes before assignment, so a failing call keeps the previous arrays; copies
        /// are stored.
        /// </summary>
        public void SetFMStep(double[] offsetHz, double[] periodSec)
        {
            validateOffsetAndPeriod(offsetHz, periodSec);
            _offSetsHz = (double[])offsetHz.Clone();
            _periodSec = (double[])periodSec.Clone();
            SetDirty();
        }

        /// <summary>
        /// a value equal to the current one returns before validation; any other negative value
        /// throws InvalidParameterException.
        /// </summary>
        public void SetFMStepSizeSecAt(int index, double value)
        {
            if (OffsetPeriodSec[index] == value)
                return;
            validatePeriod(value);
            OffsetPeriodSec[index] = value;
            SetDirty();
        }

        /// <summary>
        /// offsets are stored without any range check.
        /// </summary>
        public void SetFMOffsetHzAt(int index, double value)
        {
            if (OffsetHz[index] == value)
                return;
            OffsetHz[index] = value;
            SetDirty();
            return;
        }

        public double GetFMStepSizeSecAt(int index)
        {
            return OffsetPeriodSec[index];
        }
        public double GetFMOffsetHzAt(int index)
        {
            return OffsetHz[index];
        }

        /// <summary>
        /// same segment walk as the AM stepped Apply, starting at phase 0. Each segment starts at
        /// the phase where the previous one ended, and a tail past the last period keeps the last
        /// offset.
        /// </summary>
        protected override IQData Apply(IQData data)
        {
            IQData retVal = new IQData(data.I, data.Q, data.SamplingRateHz);

            if (OffsetPeriodSec.Length <= 0)
                return retVal;

            int startIndex = 0;
            int endIndex = (int)Math.Round(data.SamplingRateHz * OffsetPeriodSec[0]);
            double initPhase = 0;
            double nextPhase = 0;
            bool terminateLoop = false;


            for (int i = 0; i < OffsetPeriodSec.Length; i++)
            {
                endIndex = startIndex + (int)Math.Round(retVal.SamplingRateHz * OffsetPeriodSec[i]);

                if (startIndex < retVal.Length && endIndex < retVal.Length)
                {
                    ApplyOffset(ref retVal, startIndex, (endIndex - startIndex), OffsetHz[i], initPhase, ref nextPhase);
                }
                else if (startIndex < retVal.Length)
                {
                    ApplyOffset(ref retVal, startIndex, (retVal.Length - startIndex), OffsetHz[i], initPhase, ref nextPhase);
                }

                // carries the phase on even when a segment was clipped, keeping the next rotation
                // continuous.
                initPhase = nextPhase;
                startIndex = endIndex;
                if (startIndex >= retVal.Length)
                {
                    terminateLoop = true;
                    break;
                }
            }

            if (!terminateLoop)
            {
                int index = OffsetHz.Length - 1;
                ApplyOffset(ref retVal, startIndex, (retVal.Length - startIndex), OffsetHz[index], initPhase, ref nextPhase);
            }
            return retVal;
        }

        private double[] OffsetHz
        {
            get
            {
                return _offSetsHz;
            }
        }
        private double[] OffsetPeriodSec
        {
            get
            {
                return _periodSec;
            }
        }

        /// <summary>
        /// a null array throws NullReferenceException explicitly; after that the lengths must match
        /// and every period must be at least 0.
        /// </summary>
        private void validateOffsetAndPeriod(double[] offset, double[] periodSec)
        {
            if (offset == null || periodSec == null)
                throw new NullReferenceException();
            if (offset.Length != periodSec.Length)
                throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.FMStepArraySizeMismatch);
            validateOffset(offset);
            validatePeriod(periodSec);
        }

        private void validateOffset(double[] offset)
        {
        }

        private void validatePeriod(double[] periodSec)
        {
            for (int i = 0; i < periodSec.Length; i++)
            {
                validatePeriod(periodSec[i]);
            }
        }

        private void validatePeriod(double periodSec)
        {
            if (periodSec < 0)
                throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.StepSizeGreaterThan0);
        }
    }
    #endregion
}
