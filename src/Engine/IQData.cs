namespace SolleTix.Engine {
    using System;
    using System.Collections;
    
    
    [Serializable]
    public class IQData : System.Runtime.Serialization.ISerializable {
        private double[] _i;

        private double[] _q;

        private double _samplingRateHz;

        public IQData() {
            _i = new double[0];
            _q = new double[0];
            _samplingRateHz = 100000000;
        }
        
        /// <summary>
        /// If either array is null both become empty; otherwise lengths must match and both are
        /// cloned. The rate goes through the checking setter.
        /// </summary>
        public IQData(double[] i, double[] q, double samplingRateHz) {
            if (i == null || q == null) {
                _i = new double[0];
                _q = new double[0];
            }
            else {
                VerifyIQ(i, q);
                _i = ((double[])(i.Clone()));
                _q = ((double[])(q.Clone()));
            }
            SamplingRateHz = samplingRateHz;
        }
        
        /// <summary>
        /// Keeps the given arrays without copying and without checking length or rate.
        /// </summary>
        public IQData(ref double[] i, ref double[] q, double samplingRateHz) {
            _i = i;
            _q = q;
            _samplingRateHz = samplingRateHz;
        }
        
        public IQData(int size, double samplingRateHz) {
            if ((size < 0)) {
                throw new Engine.Exceptions.InvalidParameterException(StringResource.SizeLargerThan0);
            }
            _i = new double[size];
            _q = new double[size];
            SamplingRateHz = samplingRateHz;
        }
        
        public IQData(IQData copy) {
            if (copy == null) {
                _i = new double[0];
                _q = new double[0];
                _samplingRateHz = 100000000;
                return;
            }
            _i = ((double[])(copy._i.Clone()));
            _q = ((double[])(copy._q.Clone()));
            _samplingRateHz = copy.SamplingRateHz;
        }
        
        /// <summary>
        /// Any missing entry, length mismatch or out-of-range rate resets to empty arrays and 100
        /// MHz rather than failing deserialization.
        /// </summary>
        public IQData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            try {
                _i = ((double[])(info.GetValue("IData", typeof(double[]))));
                _q = ((double[])(info.GetValue("QData", typeof(double[]))));
                _samplingRateHz = ((double)(info.GetValue("SamplingRate", typeof(double))));
                VerifyIQ(_i, _q);
                VerifySamplingRate(_samplingRateHz);
            }
            catch (System.Exception ) {
                _i = new double[0];
                _q = new double[0];
                _samplingRateHz = 100000000;
            }
        }
        
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            info.AddValue("IData", _i);
            info.AddValue("QData", _q);
            info.AddValue("SamplingRate", _samplingRateHz);
        }
        
        /// <summary>
        /// Discards the current data: both arrays are replaced by new zero-filled ones of size.
        /// </summary>
        public void ReSize(int size) {
            if ((size < 0)) {
                throw new Engine.Exceptions.InvalidParameterException(StringResource.SizeLargerThan0);
            }
            _i = new double[size];
            _q = new double[size];
        }
        
        public void SetData(double[] i, double[] q) {
            VerifyIQ(i, q);
            _i = ((double[])(i.Clone()));
            _q = ((double[])(q.Clone()));
        }
        
        public void GetDataRef(out double[] i, out double[] q) {
            i = _i;
            q = _q;
        }
        
        public double[] I {
            get {
                return _i;
            }
        }
        
        public double[] Q {
            get {
                return _q;
            }
        }
        
        /// <summary>
        /// Computed anew on each read as sqrt(I² + Q²) per sample; e.g. I 3 and Q 4 give 5.
        /// </summary>
        public double[] Magnitude {
            get {
                int size = Length;
                double[] magq = new double[size];
                for (int i = 0; (i < size); i++) {
                    magq[i] = Math.Sqrt((((_i[i] * _i[i]) + (_q[i] * _q[i]))));
                }
                return magq;
            }
        }
        
        public int Length {
            get {
                return _i.Length;
            }
        }
        
        /// <summary>
        /// E.g. 1000 samples at 100 MHz is 1e-5 s.
        /// </summary>
        public double Length_Sec {
            get {
                return (Length / SamplingRateHz);
            }
        }
        
        public double SamplingRateHz {
            get {
                return _samplingRateHz;
            }
            set {
                VerifySamplingRate(value);
                _samplingRateHz = value;
            }
        }
        
        /// <summary>
        /// Returns a new block of exactly length samples; the part past the end of this data stays
        /// zero. E.g. Length 10, start 8, length 4 copies two samples and leaves two zeros.
        /// </summary>
        public IQData GetIQData(int start, int length) {
            IQData iqd = new IQData(length, SamplingRateHz);
            int end = Math.Min(Length, (start + length));
            int newi = 0;
            for (int i = start; (i < end); i++) {
                iqd.I[newi] = I[i];
                iqd.Q[newi] = Q[i];
                newi++;
            }
            return iqd;
        }
        
        /// <summary>
        /// Writes into this object's arrays in place; Array.CopyTo throws if data does not fit from
        /// start. The sampling rates are not compared.
        /// </summary>
        public void PutIQData(IQData data, int start) {
            data.I.CopyTo(I, start);
            data.Q.CopyTo(Q, start);
        }
        
        public bool IsEqualTo(IQData target) {
            if ((target == null)) {
                return false;
            }
            if ((Length != target.Length)) {
                return false;
            }
            for (int i = 0; (i < Length); i++) {
                if (((I[i] != target.I[i]) 
                            || (Q[i] != target.Q[i]))) {
                    return false;
                }
            }
            return true;
        }
        
        private void VerifyIQ(double[] i, double[] q) {
            if ((i.Length != q.Length)) {
                throw new Engine.Exceptions.ArraySizeMismatchException();
            }
        }
        
        /// <summary>
        /// Both limits are inclusive.
        /// </summary>
        private void VerifySamplingRate(double samplingRateHz) {
            if (((samplingRateHz < HWLimit.ArbSamplingRate_Min) || (samplingRateHz > HWLimit.ArbSamplingRate_Max))) {
                throw new Engine.Exceptions.InvalidParameterException(StringResource.GetSamplingRateOutofRangeStr(HWLimit.ArbSamplingRate_Min, HWLimit.ArbSamplingRate_Max));
            }
        }
    }
}
