/*
 * Converts a pattern into a list of sample-counted pulses, then groups that list into qualified
 * compression units. PatternToFullPulseListConverter.Apply first shifts time between the pattern's
 * PreambleOfftimeSec and OfftimeSec to cover the marker outreach. It then builds one FullPulse per
 * item through AddToList, which shares a data block among equal reference pulses and carries
 * rounding error from pulse to pulse. Both converters read static values set by
 * CompressionProperties.Refresh, which must have run for the current signal first.
 */
namespace SolleTix.Engine {
    using System;
    using System.Collections;
    
    
    internal  class PatternToFullPulseListConverter {
        
        protected PatternToFullPulseListConverter() {
        }
        
        public static FullPulseCollection Apply(Pattern pattern) {
            double preambleSec = pattern.PreambleOfftimeSec;
            double samplingRateHz = pattern.SigProperties.SamplingRateHz;
            FullPulseCollection pulseList = new FullPulseCollection();
            // Uses the preamble as passed in, before the shifting below; e.g. 2 µs at 100 MHz
            // gives 200 points.
            pulseList.SignalStartOffsetPts = ((int)(System.Math.Round((preambleSec * samplingRateHz))));
            pulseList.SigProperties.Copy(pattern.SigProperties);

            ArrayList wfmDataBlockList = new ArrayList();
            double accuErrorPts = 0;
            double offTimeSec = pattern.OfftimeSec;
            double preOffTimeSec = pattern.PreambleOfftimeSec;

            // Shortfall of the preamble against the rise-side outreach. E.g. outreach -270 ns and
            // preamble 100 ns give 170 ns; with 1 µs of off time the writes below change the
            // caller's pattern to a 270 ns preamble and 830 ns off time. A 300 ns preamble gives
            // 0.
            double reqRepositionSec = Math.Max((0 - (CompressionProperties.MarkerOutReach_Rise_EdgeOffset_Sec + preOffTimeSec)), 0);
            double reducOffTimeSec = Math.Min(reqRepositionSec, offTimeSec);
            if ((reducOffTimeSec > 0))
            {
                pattern.PreambleOfftimeSec = (pattern.PreambleOfftimeSec + reducOffTimeSec);
                pattern.OfftimeSec = (pattern.OfftimeSec - reducOffTimeSec);
            }


            // With no shortfall, preamble beyond what the rise outreach needs moves into the off
            // time until the off time reaches the fall-side outreach. E.g. fall outreach 50 ns,
            // off time 20 ns, rise outreach -50 ns, preamble 200 ns: 30 ns moves, leaving 170 ns
            // and 50 ns.
            if ((reqRepositionSec <= 0))
            {
                double movableSec = Math.Max((CompressionProperties.MarkerOutReach_Fall_EdgeOffset_Sec - offTimeSec), 0);
                double supportedSec = Math.Max(0, (0 - CompressionProperties.MarkerOutReach_Rise_EdgeOffset_Sec));
                double availableSec = (preOffTimeSec - supportedSec);
                if ((availableSec > 0))
                {
                    double extSec = Math.Min(movableSec, availableSec);
                    if ((extSec > 0))
                    {
                        pattern.PreambleOfftimeSec = (pattern.PreambleOfftimeSec - extSec);
                        pattern.OfftimeSec = (pattern.OfftimeSec + extSec);
                    }
                }
            }


            // A nonzero preamble becomes a leading item with an all-zero envelope and the preamble
            // as PRI, so it enters the block list and error accumulation first.
            if ((pattern.PreambleOfftimeSec > 0))
            {
                PatternItem preItem = new PatternItem();
                Envelope_Std_Trapezoidal envelope = new Envelope_Std_Trapezoidal();
                envelope.FallTimeSec = 0;
                envelope.RiseTimeSec = 0;
                envelope.WidthTimeAt100_Sec = 0;

                preItem.RefPulse = new Pulse( envelope, null);
                preItem.PRISecond = pattern.PreambleOfftimeSec;
                FullPulse fpulse = AddToList(wfmDataBlockList, preItem, pattern.SigProperties, ref accuErrorPts);
                pulseList.Insert(0, fpulse);
            }

            foreach (PatternItem item in pattern) {
                FullPulse fpulse = AddToList(wfmDataBlockList, item, pattern.SigProperties, ref accuErrorPts);
                pulseList.Add(fpulse);
            }
            return pulseList;
        }
        
        /// <summary>
        /// Builds one FullPulse, reusing the first block whose reference pulse matches or
        /// registering a new one. accuErrorPts belongs to the caller and carries the running sample
        /// error across calls.
        /// </summary>
        private static FullPulse AddToList(System.Collections.ArrayList wfmDataBlockList, PatternItem item, SignalProperties sigProp, ref double accuErrorPts) {
            double samplingRateHz = sigProp.SamplingRateHz;
            FullPulse pulse = new FullPulse();
            
            // Check if same pulse exists -------------------------------------------
            CompressionWFMDataBlock block = null;
            foreach (CompressionWFMDataBlock item2 in wfmDataBlockList) {
                if (item2.FromSamePulse(item.RefPulse)) {
                    block = item2;
                    break;
                }
            }
            
            // Prepare IQData
            if ((block == null)) {
                block = new CompressionWFMDataBlock(item.RefPulse, samplingRateHz);
                wfmDataBlockList.Add(block);
            }
            // Negative off time is rejected; the -1e-12 s tolerance lets round-off near zero pass.
            if ((item.OffTimeSecond < -1E-12)) {
                throw new Engine.Exceptions.VerificationException(StringResource.PRIShorterThanOnTime);
            }

            double dataErrorPts = block.IQDataError_NSamples;
            // The block's sub-sample error is taken off the off time so pulse plus off time stays
            // near the ideal length; negative results are clamped to zero.
            double reqOffTimePts = ((item.OffTimeSecond 
                        * samplingRateHz) - dataErrorPts);

            if ((reqOffTimePts < 0)) {
                reqOffTimePts = 0;
            }

            pulse.RefDataBlock = block;
            pulse.OffTimePts = ((long)(System.Math.Round(reqOffTimePts)));
            pulse.FullPulseError_Pts = (pulse.TotalNSamples - (item.PRISecond * samplingRateHz));
            accuErrorPts = (accuErrorPts + pulse.FullPulseError_Pts);

            // Keeps the running error near zero by moving one off-time sample. E.g. +0.3 per
            // pulse: 0.3, then 0.6 drops a sample to -0.4, then -0.1. No sample is dropped when
            // off time is zero, so the error can stay at or above 0.5.
            if ((accuErrorPts >= 0.5)) {
                if ((pulse.OffTimePts > 0)) {
                    accuErrorPts = (accuErrorPts - 1);
                    pulse.OffTimePts = (pulse.OffTimePts - 1);
                }
            }
            else {
                if ((accuErrorPts <= -0.5)) {
                    accuErrorPts = (accuErrorPts + 1);
                    pulse.OffTimePts = (pulse.OffTimePts + 1);
                }
            }
            return pulse;
        }
    }
    
    
    internal  class FullPulseListToQulifiedUnitConverter {
        
        protected FullPulseListToQulifiedUnitConverter() {
        }
        
        /// <summary>
        /// A unit that reports IsQualified is stored and a new one started before the next pulse,
        /// so units close only when another pulse follows. The final pulse is added with true. A
        /// trailing unit that never qualifies is merged into the previous unit, or
        /// VerificationException is thrown if there is none.
        /// </summary>
        public static QualifiedCompressionUnit[] Apply(FullPulseCollection pulseList) {
            if ((pulseList.Count == 0)) {
                return new QualifiedCompressionUnit[0];
            }
            
            // Initialize a unit
            ArrayList unitList = new ArrayList();
            FullPulseCollection conctList = new FullPulseCollection();
            int minSepDist = CompressionProperties.MinSeperableDistance;
            QualifiedCompressionUnit unit = new QualifiedCompressionUnit(minSepDist);

            // Process
            int i = 0;
            foreach (FullPulse item in pulseList) {
                // Check if new unit is needed -------------------------------------------------
                if (unit.IsQualified) {
                    unitList.Add(unit);
                    unit = new QualifiedCompressionUnit(minSepDist);
                }

                if ((i >= (pulseList.Count - 1)))
                {
                    unit.AddFullPulse(item, true);
                }
                else {
                    unit.AddFullPulse(item, false);
                }
                i = (i + 1);
            }

            if ((unit.IsQualified == false)) {
                if ((unitList.Count < 1)) {
                    throw new Engine.Exceptions.VerificationException(StringResource.NoEnoughSamplePoints);
                }
                
                // Fixed unit
                QualifiedCompressionUnit lastUnit = ((QualifiedCompressionUnit)(unitList[(unitList.Count - 1)]));
                // lastUnit is the object already stored in unitList, so these additions reach the
                // returned array; only the final pulse gets true.
                for (int pi = 0; (pi < unit.FullPulseCount); pi++) {
                    if ((pi < (unit.FullPulseCount - 1))) {
                        lastUnit.AddFullPulse(unit.GetFullPulse(pi), false);
                    }
                    else {
                        lastUnit.AddFullPulse(unit.GetFullPulse(pi), true);
                    }
                }
            }
            else {
                unitList.Add(unit);
            }
            return ((QualifiedCompressionUnit[])(unitList.ToArray(typeof(QualifiedCompressionUnit))));
        }
    }
}
