/*
 * Pulse pairs an envelope with an optional modulator and three built-in adjustments: frequency
 * offset, amplitude scale and phase offset. GetIQData renders the envelope at a given sampling
 * rate, then applies the frequency offset, scale, phase offset and modulator in that fixed order.
 * Each stage runs only when its setting departs from its neutral value, and PBGC.Collect is
 * requested after every stage. Copy and IsEqualTo work on the same set of settings.
 */
using System;

namespace SolleTix.Engine
{
	internal class Pulse
	{
		//======================================================================
		public enum	EnvelopeType
		{
			Trapezoidal=0,
			RaisedCosine=1,
			CustomShape=2,
			CustomIQ=3
		}
		
		public enum ModulationType
		{
			None=0,
			AM_Scale=1,
			AM_Step=2,
			FM_Offset=3,
			FM_Chirp=4,
			FM_Step=5,
			PM_Offset=6,
			PM_BPSK=7,
			PM_CustomBPSK=8,
			PM_QPSK=9,
			PM_Barker=10
		}
		//======================================================================
		
		IQModulator					_modulator=null;
		/// <summary>
		/// These three always exist, so the offset and scale properties can be read and written
		/// without null checks.
		/// </summary>
		IQModulator_FM_Offset		_offsetMod = new IQModulator_FM_Offset();
		IQModulator_AM_Scale		_scaleMod = new IQModulator_AM_Scale();
		IQModulator_PM_Offset		_pmOffset = new IQModulator_PM_Offset();
		Envelope					_pulseShape=new Envelope_Std_Trapezoidal();
		//======================================================================
		public Pulse()
		{
		}

		public Pulse(Envelope pulseShape,IQModulator modulation)
		{
			if (pulseShape==null)
				throw new NullReferenceException("A pulse must have a envelope");
			_modulator=modulation;
			_pulseShape=pulseShape;
		}

		public Pulse(Pulse copy)
		{
			Copy(copy);
		}

		//======================================================================
		public void Copy(Pulse copy)
		{
			// The modulator is cloned rather than shared, and the source envelope is copied into
			// this pulse's existing envelope object.
			if (copy._modulator==null)
				_modulator=null;
			else
				_modulator=copy._modulator.Clone();

			_offsetMod.FreqOffsetHz=copy.FreqOffsetHz;
			_scaleMod.LinearScale = copy.LinearScale;
			_pmOffset.PhaseOffsetRad = copy.PhaseOffsetRad;
			_pulseShape.Copy(copy._pulseShape);
		}

		//======================================================================
		public virtual int GetEstDataSize(double SamplingRate_Hz,out double timeErrorSec)
		{
			// Only the envelope is consulted; no modulator plays a part in the estimate.
			return _pulseShape.EstProfieSize(SamplingRate_Hz,out timeErrorSec);
		}

		public virtual IQData GetIQData(double SamplingRate_Hz,out double timeErrorSec)
		{
			if (_pulseShape==null)
				throw new NullReferenceException("Pulse Shape not defined");
			IQData data=_pulseShape.GetProfile(SamplingRate_Hz, out timeErrorSec);
			if (FreqOffsetHz!=0)
			{
				data=_offsetMod.Apply(data, RiseTimeSecond, FallTimeSecond);
				PBGC.Collect();
			}

			// A scale of 0 dB counts as no scaling and skips this stage.
			if (ScaleDBPower!=0)
			{
				data=_scaleMod.Apply(data, RiseTimeSecond, FallTimeSecond);
				PBGC.Collect();
			}

			// Phase is tested modulo 2π, so offsets of 2π or -2π count as none and skip the stage.
			if (PhaseOffsetRad % (Math.PI*2) != 0)       
			{
				data=_pmOffset.Apply(data, RiseTimeSecond, FallTimeSecond);
				PBGC.Collect();
			}
			if (_modulator!=null)
			{
				data=_modulator.Apply(data,RiseTimeSecond,FallTimeSecond);
				PBGC.Collect();
			}
			return data;
		}
		/// <summary>
		/// Two pulses are equal when they are the same instance, or when their offsets, scale,
		/// envelope and modulator all match. A modulator present on only one side makes them
		/// differ; two null modulators, or the same modulator instance, need no further check.
		/// </summary>
		public virtual bool IsEqualTo(Pulse pulse)
		{
			if (this==pulse)
				return true;
			if (FreqOffsetHz!=pulse.FreqOffsetHz)               
				return false;
			if (LinearScale!=pulse.LinearScale)             
				return false;
			if (PhaseOffsetRad!=pulse.PhaseOffsetRad)                   
				return false;
			if (! _pulseShape.IsEqualTo(pulse._pulseShape))                    
				return false;
			if ((Modulation==null) && (pulse.Modulation!=null))
				return false;
			if ((Modulation!=null) && (pulse.Modulation==null))
				return false;
			if ((Modulation!=pulse.Modulation) && (!Modulation.IsEqualTo(pulse.Modulation)))           
				return false;
			return true;
		}

		//============================================
		//Pulse Shape Properties
		//============================================
		public double FreqOffsetHz
		{
			set{_offsetMod.FreqOffsetHz=value;}
			get{return _offsetMod.FreqOffsetHz;}
		}

		protected double LinearScale
		{
			set{_scaleMod.LinearScale=value;}
			get{return _scaleMod.LinearScale;}
		}

		public double ScaleDBPower
		{
			set{_scaleMod.ScaleDBPower=value;}
			get{return _scaleMod.ScaleDBPower;}
		}

		public double PhaseOffsetRad
		{
			set{_pmOffset.PhaseOffsetRad=value;}
			get{return _pmOffset.PhaseOffsetRad;}
		}

		public IQModulator Modulation
		{
			get{return _modulator;}
		}

		//============================================
		//Pulse Shape Read Only Properties
		//============================================
		public double RiseTimeSecond
		{
			get{return _pulseShape.RiseTimeSec;}
		}
		public double FallTimeSecond
		{
			get{return _pulseShape.FallTimeSec;}
		}
		/// <summary>
		/// The only envelope timing that can be written through Pulse; the other widths are
		/// read-only.
		/// </summary>
		public double Pulse100To100RangenSecond
		{
			get{return _pulseShape.WidthTimeAt100_Sec;}
			set{_pulseShape.WidthTimeAt100_Sec=value;}
		}
		public double PulseWidth6DB_Sec
		{
			get{return _pulseShape.WidthTimeAt6DB_Sec;}
		}
		public double FullWidthSecond
		{
			get{return _pulseShape.FullWidthSec;}
		}
	}
}
