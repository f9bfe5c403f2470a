/*
 * Groups consecutive full pulses into units that the compressor can compare and reuse, and reports
 * each unit's sample counts, on-time data, pulse positions and widths. A FullPulse pairs an
 * on-time data block with a count of off-time points that follow it. FullPulseCollection is the
 * typed list that holds them. QualifiedCompressionUnit takes pulses through AddFullPulse until its
 * accumulated size and latest off time make it qualified. Two units match for compression when
 * every pulse matches, except that the last pulse's off time is ignored. That trailing gap is the
 * unit's adjustable part: OffTimePts reads it and ReduceOffTime shortens it.
 */
using System;
using System.Collections;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine {
    internal class QualifiedCompressionUnit{
        private FullPulseCollection _subUnitList = null;		//this contains all subunits(mimimum 2, one on time one zero time.
        private bool _isQualified = false;								//when the total number of zero time point reaches minimum, it makes it true.
        private long _currentSize = 0;                                                  //this tells how many points are added to the subunits.
        /// <summary>
        /// Threshold in points: a non-final pulse whose off time is shorter than this leaves the
        /// unit unqualified, so that short gap stays inside the unit and the next pulse joins it.
        /// </summary>
        private int _minDistanceBWPulses = 0;

        public QualifiedCompressionUnit(int MinDistanceBWPulses){
            _subUnitList = new FullPulseCollection();
            _minDistanceBWPulses = MinDistanceBWPulses;
        }

        public bool IsQualified{
            get {return _isQualified;}
        }

        /// <summary>
        /// Appends a pulse and decides whether the unit can close. The summed size must first reach
        /// ArbSegmentSize_Min; after that the pulse just added decides. With a minimum of 100 and a
        /// minimum distance of 50, pulses of 60 and 70 points reach 130. The unit then qualifies if
        /// the second pulse's off time is 80, but keeps collecting if it is 40. Once set, the flag
        /// is never cleared here.
        /// </summary>
        public void AddFullPulse(FullPulse fullPulse, bool isLastPulse){
            _subUnitList.Add(fullPulse);
            _currentSize += fullPulse.TotalNSamples;
            if(_currentSize >= HWLimit.ArbSegmentSize_Min){
                if(isLastPulse){
                    // For the final pulse the size must exceed the minimum strictly, so a total
                    // exactly equal to it leaves the unit unqualified.
                    if(_currentSize > HWLimit.ArbSegmentSize_Min){
                        _isQualified = true;
                    }
                }
                else{
                    // A negative off time means the next pulse would start inside this one, so it
                    // is rejected. An off time below the minimum distance leaves the flag
                    // unchanged, so the following pulse is added to this same unit.
                    if(fullPulse.OffTimePts < 0){
                        throw new UnexpectedException(StringResource.PulseCannotOverlap);
                    }
                    else if(fullPulse.OffTimePts < _minDistanceBWPulses){
                    }
                    else{
                        _isQualified = true;
                    }
                }
            }
        }

        /// <summary>
        /// Places a pulse with no on-time shape at the front, carrying nPoints as its off time, and
        /// shifts every existing pulse up by one index.
        /// </summary>
        public void InsertPreamble(int nPoints){
            _subUnitList.Insert(0, FullPulse.CreateNullPulse(nPoints));
        }

        public FullPulse GetFullPulse(int index){
            return _subUnitList[index];
        }

        /// <summary>
        /// This function very important. It implements the Compression Algorithm
        /// </summary>
        public bool HaveSameOnTimeData(QualifiedCompressionUnit unit){
            // Units match only when they have the same non-zero pulse count; two empty units never
            // match, so empty units are never merged.
            int count = this.FullPulseCount;
            if(count != unit.FullPulseCount){
                return false;
            }
            if(count == 0){
                return false;
            }
            // Every pulse but the last must match fully, off time included, because those gaps are
            // part of the data that GetOnTimeData produces.
            for(int i = 0; i < count - 1; i ++){
                if(!_subUnitList[i].IsEqualTo(unit.GetFullPulse(i))){
                    return false;
                }
            }
            // The last pulse is compared by data block alone, since its off time is the trailing
            // gap that GetOnTimeData leaves out; units that differ only there can share one block.
            if(!_subUnitList[count - 1].RefDataBlock.IsEqualTo(unit.GetFullPulse(count - 1).RefDataBlock)){
                return false;
            }
            return true;
        }

        public int FullPulseCount{
            get {return _subUnitList.Count;}
        }

        /// <summary>
        /// The unit's trailing gap, taken from the last pulse; an empty unit reports 0.
        /// </summary>
        public long OffTimePts {
            get {
                if(this.FullPulseCount < 1){
                    return 0;
                }
                else{
                    return this.GetFullPulse(this.FullPulseCount - 1).OffTimePts;
                }
            }
        }

        /// <summary>
        /// Shortens the trailing gap by nPts points on the last pulse; an empty unit is left
        /// unchanged.
        /// </summary>
        public void ReduceOffTime(int nPts){
            int count = this.FullPulseCount;
            if(count < 1){
                return;
            }
            else{
                FullPulse pulse = this.GetFullPulse(count - 1);
                pulse.OffTimePts = pulse.OffTimePts - nPts;
            }
        }

        /// <summary>
        /// Recomputed on every read as the sum of each pulse's off time plus its block's samples.
        /// </summary>
        public long NSamples{
            get{
                long result = 0;
                foreach(FullPulse pulse in _subUnitList){
                    result += pulse.TotalNSamples;
                }
                return result;
            }
        }

        /// <summary>
        /// Total size minus only the trailing gap, so gaps between earlier pulses count as on-time
        /// samples.
        /// </summary>
        public long OnTimeSamples{
            get{
                return this.NSamples - OffTimePts;
            }
        }

        /// <summary>
        /// Concatenates the pulses' data in order. Every pulse but the last contributes its data
        /// plus its off time; the last contributes only its on-time block, matching what
        /// HaveSameOnTimeData compares.
        /// </summary>
        public ArbData GetOnTimeData(){
            ArbData data = new ArbData();
            int i = 0;
            int len = _subUnitList.Count;

            foreach(FullPulse pulse in _subUnitList) {
                ArbData temp;
                if(i < len - 1){
                    temp = pulse.GetFullPulseData();        //This makes sure the "OFF" time in pulse are filled with its own data.
                }
                else{
                    temp = pulse.GetOnTimeData();
                }
                data.Add(temp);
                i ++;
            }

            return data;
        }

        /// <summary>
        /// Start offsets, measured from the unit start, of pulses that have on-time samples. Each
        /// pulse advances the running offset by its total size. For example, pulses (on 0, off 40),
        /// (on 10, off 20) and (on 5, off 15) give positions 40 and 70.
        /// </summary>
        public long[] PulsePositions{
            get{
                ArrayList positions = new ArrayList();
                long position = 0;
                foreach(FullPulse pulse in _subUnitList) {
                    if(pulse.NOnTimeSamples > 0){
                        positions.Add(position);
                    }
                    position += pulse.TotalNSamples;
                }

                return (long[])positions.ToArray(typeof(long));
            }
        }

        /// <summary>
        /// On-time widths of the same pulses and in the same order as PulsePositions; the example
        /// there gives 10 and 5.
        /// </summary>
        public int[] OnTimeWidths{
            get{
                ArrayList result = new ArrayList();
                int width = 0;

                foreach(FullPulse pulse in _subUnitList) {
                    width = pulse.NOnTimeSamples;
                    if(width > 0){
                        result.Add(width);
                    }
                }

                return (int[])result.ToArray(typeof(int));
            }
        }

        /// <summary>
        /// Leading off time before the first pulse with on-time samples. It is 0 if the unit is
        /// empty or starts with on-time data. Otherwise it is the summed off time of the leading
        /// pulses without on-time samples, or of all pulses if none has any.
        /// </summary>
        public long NPreamble{
            get{
                if(_subUnitList.Count < 1){
                    return 0;
                }
                if(_subUnitList[0].NOnTimeSamples > 0){
                    return 0;
                }

                long points = 0;
                foreach(FullPulse pulse in _subUnitList){
                    if(pulse.NOnTimeSamples > 0){
                        return points;
                    }
                    points += pulse.OffTimePts;
                }
                return points;
            }
        }
    }

    /// <summary>
    /// One pulse's on-time data block plus the count of off-time points after it;
    /// FullPulseError_Pts is only stored and returned here.
    /// </summary>
    internal class FullPulse{
        private CompressionWFMDataBlock _refDataBlock = null;
        private long _offTimePts = 0;
        private double _fullPulseError_Pts = 0;

        public FullPulse(){
        }

        /// <summary>
        /// Builds a filler pulse whose trapezoid envelope has zero rise, fall and width and that
        /// carries the requested points as off time; InsertPreamble uses it for leading gaps.
        /// </summary>
        public static FullPulse CreateNullPulse(int points){
            Envelope_Std_Trapezoidal env = new Envelope_Std_Trapezoidal();
            env.FallTimeSec = 0;
            env.RiseTimeSec = 0;
            env.WidthTimeAt100_Sec = 0;
            Pulse pulse = new Pulse(env, null);
            CompressionWFMDataBlock block = new CompressionWFMDataBlock(pulse, 100e6);
            FullPulse fullPulse = new FullPulse();
            fullPulse.RefDataBlock = block;
            fullPulse.OffTimePts = points;

            return fullPulse;
        }

        public CompressionWFMDataBlock RefDataBlock{
            get{return _refDataBlock;}
            set{_refDataBlock = value;}
        }

        public long OffTimePts{
            get{return _offTimePts;}
            set{_offTimePts = value;}
        }

        public double FullPulseError_Pts{
            get{return _fullPulseError_Pts;}
            set{_fullPulseError_Pts = value;}
        }

        /// <summary>
        /// Off time plus the block's sample count; a pulse without a block counts only its off
        /// time.
        /// </summary>
        public long TotalNSamples{
            get{
                if(_refDataBlock != null){
                    return _offTimePts + _refDataBlock.NSamples;
                }
                else{
                    return _offTimePts;
                }
            }
        }

        public int NOnTimeSamples{
            get{
                return _refDataBlock.NSamples;
            }
        }

        /// <summary>
        /// Two pulses are equal when their off times match and their blocks are the same object or
        /// report equality through their own IsEqualTo. Off time is checked first, so differing
        /// gaps fail before any data comparison.
        /// </summary>
        public bool IsEqualTo(FullPulse fullPulse){
            if(this.OffTimePts != fullPulse.OffTimePts){
                return false;
            }
            if(this.RefDataBlock == fullPulse.RefDataBlock){
                return true;
            }
            if(this.RefDataBlock.IsEqualTo(fullPulse.RefDataBlock)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the block's samples without any off time, used for the last pulse of a unit.
        /// </summary>
        public ArbData GetOnTimeData(){
            ArbData data = new ArbData();
            data.Add(_refDataBlock.GetData());
            return data;
        }

        /// <summary>
        /// Adds the block's samples, then passes whatever part of TotalNSamples lies beyond the
        /// segment length to ArbData.Add as a point count. Nothing extra is added when the segment
        /// already covers the total.
        /// </summary>
        public ArbData GetFullPulseData(){
            ArbData data = new ArbData();
            PBSegment data2 = _refDataBlock.GetData();
            data.Add(data2);
            long points = TotalNSamples - data2.Length;
            if(points > 0){
                data.Add(points);
            }
            return data;
        }
    }

    /// <summary>
    /// Typed list of FullPulse that also carries signal properties and a start offset in points for
    /// the converted pattern as a whole.
    /// </summary>
    internal class FullPulseCollection : CollectionBase {
        private SignalProperties _signalProperties;
        private int _signalStartOffsetPts;
        public FullPulseCollection():base(){
            _signalProperties = new SignalProperties();
        }

        /// <summary>
        /// Null pulses are skipped here, while Insert adds whatever it is given.
        /// </summary>
        public void Add(FullPulse fullPulse){
            if(fullPulse != null){
                this.List. Add (fullPulse);
            }
        }

        public void Insert(int index, FullPulse fullPulse){
            this.List.Insert(index, fullPulse);
        }

        public void Remove(FullPulse fullPulse){
            this.List.Remove(fullPulse);
        }

        public void Remove(int index){
            this.List.RemoveAt(index);
        }

        public FullPulse this[int index]{
            get {
                return (FullPulse)this.List[index];
            }
        }

        public SignalProperties SigProperties{
            get {return _signalProperties;}
        }

        public int SignalStartOffsetPts{
            get{return _signalStartOffsetPts;}
            set{_signalStartOffsetPts = value;}
        }
    }
}
