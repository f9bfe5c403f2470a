/*
 * Turns a pattern into a compressed, sequence-based signal, and can expand such a signal back into
 * one flat sample segment. Apply(Pattern) and Validate both use CreateEmptySignal. That method
 * converts the pattern to full pulses and groups them into qualified units. Compress then turns
 * each unit into a building block plus an off-time zero count. CreateSignalTwoSeg places the
 * blocks at even addresses and writes, per unit, an on-time sequence entry followed by repeated
 * zero segments. Validate stops there for its estimates, while Apply(Pattern) also has each block
 * write its samples.
 */
using System;
using Agilent.SSPGU.Hardware;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine {
    internal class Compressor {
        /// <summary>
        /// Shared by all calls on this instance and reset at the start of CreateEmptySignal and
        /// CreateSignalTwoSeg, so its totals cover only the signal being built.
        /// </summary>
        SGMemoryUsageMonitor _memoryMonitor = new SGMemoryUsageMonitor();
        /// <summary>
        /// Multiplier on ArbSegmentSize_Min: 20 minimum segments are added to the signal size, and
        /// the same span is the length of each long zero segment in AddOffTimeSequence.
        /// </summary>
        private readonly int n60offInWaveform=20;

        /// <summary>
        /// Refreshes the static CompressionProperties from the signal properties and generator.
        /// Compress reads the marker edge offset from there, so it sees whatever the most recent
        /// Compressor set.
        /// </summary>
        public Compressor(SignalProperties sigProp, SignalGenerator sg){
            CompressionProperties.Refresh(sigProp, sg);
        }

        /// <summary>
        /// This is used to build the waveform with sequence.
        /// </summary>
        public Signal Apply(Pattern pattern) {
            SequenceBuildingBlockCollection blocks;
            Signal mysignal =CreateEmptySignal(pattern, out blocks);

            // The size is read before the blocks write their samples; if Size is smaller
            // afterwards, the difference is passed to WaveForm.Add.
            long sigsize = mysignal.Size;
            foreach(SequenceBuildingBlock block in blocks) {
                block.GetData(mysignal.Properties, mysignal.WaveForm);
            }
            long dif = sigsize - mysignal.Size;
            if(dif > 0){
                mysignal.WaveForm.Add(dif);
            }
            return mysignal;
        }

        /// <summary>
        /// this is just to estimate the signal size and the number of segments
        /// </summary>
        public void Validate(Pattern pattern, out long estPts, out int estSeg) {
            // Runs the same conversion and compression as Apply without writing samples. The
            // estimates come from the allocated size and the number of sequence entries.
            SequenceBuildingBlockCollection blocks;
            Signal mysignal = CreateEmptySignal(pattern, out blocks);
            estPts = mysignal.Size;
            estSeg = mysignal.Descriptor.Count;
        }

        private Signal CreateEmptySignal(Pattern pattern, out SequenceBuildingBlockCollection blocks){
            // An empty pattern is rejected before any conversion.
            if (pattern.Count<1)
                throw new InvalidPatternException();
            _memoryMonitor.Reset();
            // The chain runs pattern to pulses, pulses to qualified units, and units to building
            // blocks and descriptors. The start offset stored on the pulse list is passed on to
            // signal creation.
            FullPulseCollection fullPulseList = PatternToFullPulseListConverter.Apply(pattern);
            QualifiedCompressionUnit[] units = FullPulseListToQulifiedUnitConverter.Apply(fullPulseList);
            SequenceDescriptionCollection descriptors;
            this.Compress(units, out blocks, out descriptors);
            Signal sig = this.CreateSignalTwoSeg(blocks, descriptors,  pattern.SigProperties, fullPulseList.SignalStartOffsetPts);
            return sig;
        }

        /// <summary>
        /// Expands a sequenced signal into one flat segment whose size is the sum of Length times
        /// NRepeat over all descriptor entries. For example, entries (start 0, length 4, 1 repeat)
        /// and (start 8, length 2, 3 repeats) give 10 samples: 0 to 3, then 8 and 9 three times.
        /// </summary>
        public PBSegment Apply(Signal signal) {
            long waveformSize = 0;
            int i;
            for(i = 0; i < signal.Descriptor.Count; i ++){
                waveformSize += signal.Descriptor[i].Length * signal.Descriptor[i].NRepeat;
            }

            PBSegment pbSegment = new PBSegment(waveformSize);
            ArbData arbData = signal.WaveForm;
     
            // j is the write position in the output and advances once per copied sample across all
            // entries and repeats; each sample's IQ value and marker byte are copied together.
            int j = 0;
            for(int smntIndex = 0; smntIndex < signal.Descriptor.Count; smntIndex ++){
                SGSequenceDescriptorItem segment = signal.Descriptor[smntIndex];
                for(int numRepeats = 0; numRepeats < segment.NRepeat; numRepeats ++){
                    for(long k = segment.Start; k < segment.Start + segment.Length; k ++){
                        pbSegment.SetIQAt(j, arbData[k].Real, arbData[k].Imaginary);			//this is the expensive part.
                        pbSegment.SetMarker(j, arbData.GetMarkerByte(k), true);
                        j ++;
                    }
                }
            }

            return pbSegment;
        }

        /// <summary>
        /// This function is not needed for as soon as the CVU is qualified, its 
        /// signal segment is create. It is not waiting for all signals finish.
        /// 
        /// Now we will go back to this because we want to use this as a factory for 
        /// outside class so that the segement are sortted.
        /// </summary>
        protected void Compress(QualifiedCompressionUnit[] units, out SequenceBuildingBlockCollection blocks, out SequenceDescriptionCollection descriptors) {
            blocks = new SequenceBuildingBlockCollection();
            descriptors = new SequenceDescriptionCollection();

            int count = units.Length;
            // prev carries the preceding unit into AddUnit, which returns the block for the
            // current unit and the count of off-time zeros that follow it.
            QualifiedCompressionUnit prev = null;
            for(int i = 0; i < count; i ++){
                long offtimeZeros = 0;
                SequenceBuildingBlock block = blocks.AddUnit(prev, units[i], out offtimeZeros);
                if(i < count-1){ //PR is marker - special last cu
                 // Math.Min(0, offset) applies only a negative marker edge offset: -8 removes 8
                 // zero points, while 5 leaves the count unchanged. The last unit keeps its full
                 // count.
                 offtimeZeros += Math.Min(0,CompressionProperties.MarkerOutReach_Rise_EdgeOffset_Pts);
                }

                SequenceDescriptionItem item = new SequenceDescriptionItem(block, offtimeZeros);
                descriptors.Add(item);
                prev = units[i];
            }
        }

        protected Signal CreateSignalTwoSeg(SequenceBuildingBlockCollection blocks, SequenceDescriptionCollection descriptors, SignalProperties sigProperties, int signalStart){
            _memoryMonitor.Reset();
            // Waveform memory holds the blocks' samples plus 20 minimum segments, rounded up to an
            // even count. The off-time sequence entries point past the last block into this extra
            // room.
            long size = blocks.NSamples+ n60offInWaveform *HWLimit.ArbSegmentSize_Min; //to accomadate the two segemnt mixing
            if(size % 2 != 0){
                size ++;
            }
            Signal sig = new Signal(size,  _memoryMonitor);
            sig.Properties.Copy(sigProperties);
            // Setting ArbMem runs VerifyArbMem, so an oversized signal throws here before any
            // descriptor is built.
            _memoryMonitor.ArbMem = _memoryMonitor.ArbMem + size;
            // maxAddr is where the laid-out blocks end; it is used as the start address of every
            // zero segment.
            long maxAddr = this.SortingSeqBuildingBlocks(blocks);
            // Each unit adds its on-time entry followed by its zero entries, which keeps the units
            // in playback order.
            foreach(SequenceDescriptionItem item in descriptors) {
                int nSeg = AddOnTimeSequence(item, sig.Descriptor);
                this.AddOffTimeSequence(nSeg, maxAddr, sig.Descriptor);
            }
            return sig;
        }

        protected Signal CreateSignalOneSeg(SequenceBuildingBlockCollection blocks, SequenceDescriptionCollection descriptors){
            throw new FunctionNotImplementedException("CreateSignalOneSeg");
        }

        /// <summary>
        /// Gives each block a start address from the running sum of block sizes. An odd running
        /// total throws, so every block must leave the next start address even.
        /// </summary>
        private long SortingSeqBuildingBlocks(SequenceBuildingBlockCollection blocks){
            long currAddr = 0;
            foreach(SequenceBuildingBlock block in blocks) {
                block.StartAddress = currAddr;
                currAddr += block.NSamples;
                if(currAddr % 2 != 0){
                    throw new UnexpectedException(StringResource.SegmentNotOddPts);
                }
            }
            return currAddr;
        }

        private int AddOnTimeSequence(SequenceDescriptionItem descriptionItems, SGSequenceDescriptor seqDescriptor) {
            long offtimeZeros = descriptionItems.NOfftimeZeros;
            long onTimeLength = descriptionItems.RefBlock.RefLength;
            // Splits the zero points into whole minimum-size segments plus leftover points, which
            // are appended to the on-time entry. If the leftover plus the on-time data would be
            // shorter than one minimum segment, a whole segment is folded in. With a minimum of
            // 100, 250 zeros and 30 on-time points, there are 50 leftover points and 2 segments.
            // Since 80 is under 100, the entry grows to 180 points and 1 zero segment is returned.
            int numZeroPts =(int)(offtimeZeros % HWLimit.ArbSegmentSize_Min);
            int numZeroSegs = (int)Math.Floor((double)(offtimeZeros / HWLimit.ArbSegmentSize_Min));

            bool hasTrigger = descriptionItems.RefBlock.HasSignalStartTrigger;

            if((numZeroSegs > 0) && (numZeroPts + onTimeLength < HWLimit.ArbSegmentSize_Min)){
                numZeroPts = numZeroPts + HWLimit.ArbSegmentSize_Min;
                numZeroSegs = numZeroSegs - 1;
            }

            onTimeLength = onTimeLength + numZeroPts;
            // The on-time entry plays once and carries the block's signal start trigger flag.
            seqDescriptor.Add(new SGSequenceDescriptorItem(descriptionItems.RefBlock.StartAddress, onTimeLength, 1, hasTrigger));
            return numZeroSegs;
        }

        /// <summary>
        /// Writes the zero segments returned by AddOnTimeSequence as sequence entries that all
        /// start at the shared zero area after the blocks.
        /// </summary>
        private void AddOffTimeSequence(int nRepeatZeroSegment, long startAddress, SGSequenceDescriptor seqDescriptor) {
            if(nRepeatZeroSegment < 1){
                return;
            }

            int n60off = n60offInWaveform * HWLimit.ArbSegmentSize_Min;
            int n2Kzero = HWLimit.ArbSegmentSize_Min;

            int maxNSegRepeat = HWLimit.SingleSeqReptition_Max;
            // A count up to ArbSeqSize_Max becomes one entry of minimum-size zeros repeated that
            // many times. A larger count is grouped into long segments of 20 minimum segments
            // each, with the leftover kept as short repeats. The long repeats are then split into
            // entries of at most SingleSeqReptition_Max each.
            if(nRepeatZeroSegment > HWLimit.ArbSeqSize_Max) {
                int remainder = nRepeatZeroSegment % n60offInWaveform;
                int nMaxRepeat = (int)Math.Floor((double)(nRepeatZeroSegment / n60offInWaveform));
                int multipleMaxRepeat = 1;
                // With a repetition limit of 1000, a count of 45010 gives a remainder of 10 and
                // 2250 long repeats. These split into 1000, 1000 and 250, so the entries are 10
                // short repeats followed by three long entries, totalling 45010 minimum segments.
                while(nMaxRepeat > HWLimit.SingleSeqReptition_Max) {
                    nMaxRepeat = nMaxRepeat - HWLimit.SingleSeqReptition_Max;
                    multipleMaxRepeat ++;
                }
                if(remainder > 0) {
                    seqDescriptor.Add(new SGSequenceDescriptorItem(startAddress, n2Kzero, remainder, false));
                }
                for(int i = 0; i < multipleMaxRepeat; i ++) {
                    if(i == multipleMaxRepeat - 1){
                        seqDescriptor.Add(new SGSequenceDescriptorItem(startAddress, n60off, nMaxRepeat, false));
                    }
                    else{
                        seqDescriptor.Add(new SGSequenceDescriptorItem(startAddress, n60off, maxNSegRepeat, false));
                    }
                }
            }
            else{
                seqDescriptor.Add(new SGSequenceDescriptorItem(startAddress, n2Kzero, nRepeatZeroSegment, false));
            }
        }
    }

    /// <summary>
    /// Keeps running totals of arb memory points and sequence entries. Both setters throw
    /// VerificationException before storing a value above the hardware maximum.
    /// </summary>
    public class SGMemoryUsageMonitor{
        long _arbmem;
        int _seqmem;
        int _maxArbMem = HWLimit.ArbMemSize_Max;
        int _maxSeq = HWLimit.ArbSeqSize_Max;

        public SGMemoryUsageMonitor() {
        }

        public static int MaxSegRepeat{
            get {
                return HWLimit.SingleSeqReptition_Max;
            }
        }

        public long ArbMem{
            get{
                return _arbmem;
            }
            set{
                SGMemoryUsageMonitor.VerifyArbMem(value);
                _arbmem = value;
            }
        }

        public int SeqMem{
            get{
                return _seqmem;
            }
            set{
                SGMemoryUsageMonitor.VerifyNSeq(value);
                _seqmem = value;
            }
        }

        /// <summary>
        /// Sets both totals to zero without any verification; Compressor calls it before each
        /// build.
        /// </summary>
        public void Reset(){
            _arbmem = 0;
            _seqmem = 0;
        }

        /// <summary>
        /// Throws when nRepeat is above the single-segment repetition limit; a value equal to the
        /// limit passes.
        /// </summary>
        public static void VerifyNRepeat(int nRepeat){
            if(HWLimit.SingleSeqReptition_Max < nRepeat){
                throw new VerificationException("Number of repitition of a signal segment can not be larger than " + (HWLimit.SingleSeqReptition_Max).ToString());
            }
        }

        public static void VerifyArbMem(long arbMemSize){
            if(HWLimit.ArbMemSize_Max < arbMemSize){
                throw new VerificationException(StringResource.NoEnoughArbMemory);
            }
        }

        public static void VerifyNSeq(int nSeq){
            if(HWLimit.ArbSeqSize_Max < nSeq){
                throw new VerificationException(StringResource.NoEnoughSegment);
            }
        }
    }
}
