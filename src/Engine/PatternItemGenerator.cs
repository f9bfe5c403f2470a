/*
 * Models one entry of a pattern generator. It refers by name to a pulse in the parent's pulse
 * library, to another pattern in the pattern library, or to a plain off time, and carries a PRI,
 * repeat count, timing jitter and frequency, phase and power offsets. For an Off reference the
 * getters return neutral values and most setters throw. FlatPatternItemGenerators expands repeats,
 * jitter and nested patterns into single-repeat copies, and CreatePatternItem or CreateLastItem
 * turns each pulse copy into a PatternItem. State round-trips through ISerializable under fixed
 * string keys.
 */
using System;
using System.Collections;

namespace SolleTix.Engine
{
	[Serializable]
	public class PatternItemGenerator : PBPersist, System.Runtime.Serialization.ISerializable, ISupportVerifySignal
	{
		MireRia.PatternItemReferenceType _refType			= MireRia.PatternItemReferenceType.Pulse;
		string						    _refName			= "";                     // reference to the pulse generator
		double							_PRISecond			= 0.0;
		TimeJitter					    _timeJitter			= new TimeJitter();
		double						    _freqOffset			= 0.0;
		double						    _linearScale		= 1.0;
		
		double						    _phaseOffset_Rad	= 0.0;
		int							    _nRepeat			= 1;
		bool						    _enablePulseGate	= true;

		/// <summary>
		/// Supplies both libraries through RefPulseLib and RefPatternLib;
		/// DetachedFromPatternGenerator clears it.
		/// </summary>
		PatternGenerator				_parent				= null;

		/// <summary>
		/// Length of an Off item, kept apart from _PRISecond, so switching back to a pulse
		/// reference finds the old PRI unchanged.
		/// </summary>
		double							_offTimeDurationSec	= 0.0;

		/// <summary>
		/// Position reported while _lockPos is set; it is captured from the parent at the moment of
		/// locking.
		/// </summary>
		double							_absPos				= 0.0;
		bool							_lockPos			= false;

		/// <summary>
		/// The start flags are neither serialized nor copied by Copy. CreatePatternItem passes them
		/// on to the PatternItem it builds.
		/// </summary>
		bool							_itemStart			= false;
		bool							_patternStart		= false;


		#region constructor/destructor

		public PatternItemGenerator(PatternGenerator parent)
		{
			_parent = parent;
			// When a library is present, a new entry refers to its first pulse and gets a PRI of
			// ten times that pulse's estimated 6 dB width. An empty library throws.
			if(RefPulseLib!=null)
			{
				if( RefPulseLib.Count <=0)				
					throw new SolleTix.Engine.Exceptions.InvalidOperationException(StringResource.NoPulseToCreatePatternItem);				

				_refName = RefPulseLib[0].Name;
				_PRISecond = RefPulseLib[0].RefPulseGenerator.Est6DBWidth_Second * 10;
			}
		}

		public PatternItemGenerator(PatternGenerator parent, PatternItemGenerator copy)
		{
			// Parent is set before Copy because Copy calls SetReference, which takes a different
			// path when Parent is null.
			_parent = parent;
			Copy(copy);
		}

		public PatternItemGenerator(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			_parent				= (PatternGenerator)info.GetValue("Parent", typeof(PatternGenerator));
			_refType			= (MireRia.PatternItemReferenceType)info.GetValue("Ref Type", typeof(MireRia.PatternItemReferenceType));
			_refName			= info.GetString("Ref Name");
			_PRISecond			= info.GetDouble("PRI");
			_timeJitter			= (TimeJitter)info.GetValue("Time Jitter", typeof(TimeJitter));
			_freqOffset			= info.GetDouble("Frequency Offset");
			_linearScale		= info.GetDouble("Linear Scale");
			_phaseOffset_Rad	= info.GetDouble("Phase Offset");
			_nRepeat			= (int)info.GetValue("Repeat", typeof(int));
			_enablePulseGate	= info.GetBoolean("Enable Gate");
			_absPos				= info.GetDouble("Abs Position");
			_lockPos			= info.GetBoolean("Lock Position");
			// If the stream has no off-time key, GetDouble throws and the off time falls back to
			// the PRI.
			try 
			{
				_offTimeDurationSec	= info.GetDouble("Offtime duration second");
			}
			catch
			{
				_offTimeDurationSec = _PRISecond;
			}
		}

		#endregion

		#region ISerializable Member
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Keys must match those read by the deserializing constructor. The start flags are not
			// written, so a restored item has them false.
			info.AddValue("Parent",				_parent);
			info.AddValue("Ref Type",			_refType);
			info.AddValue("Ref Name",			_refName);
			info.AddValue("PRI",				_PRISecond);
			info.AddValue("Time Jitter",		_timeJitter);
			info.AddValue("Frequency Offset",	_freqOffset);
			info.AddValue("Linear Scale",		_linearScale);
			info.AddValue("Phase Offset",		_phaseOffset_Rad);
			info.AddValue("Repeat",				_nRepeat);
			info.AddValue("Enable Gate",		_enablePulseGate);
			info.AddValue("Abs Position",		_absPos);
			info.AddValue("Lock Position",		_lockPos);
			info.AddValue("Offtime duration second", _offTimeDurationSec);
		}
		#endregion

		/// <summary>
		/// copy everything except parent pattern generator.
		/// </summary>
		public void Copy(PatternItemGenerator copy)
		{
			// Runs first. With a parent, switching to Off seeds the off time from this item's
			// current duration, and the off-time copy below then overwrites that seed. Position,
			// lock and start flags are not copied.
			this.SetReference(copy.RefType, copy.RefName);
			this._freqOffset			= copy._freqOffset;
			this._timeJitter.DeviationSec	= copy._timeJitter.DeviationSec;
			this._timeJitter.NoiseType		= copy._timeJitter.NoiseType;
			this._linearScale			= copy._linearScale;
			this._nRepeat				= copy._nRepeat;
			this._enablePulseGate		= copy._enablePulseGate;
			this._phaseOffset_Rad		= copy._phaseOffset_Rad;
			this._PRISecond				= copy._PRISecond;
			this._offTimeDurationSec	= copy._offTimeDurationSec;
			this.SetDirty();
		}

		#region Public Properties
		public MireRia.PatternItemReferenceType RefType
		{
			get
			{
				return _refType;
			}
		}

		public string RefName
		{
			get
			{
				if(RefType == MireRia.PatternItemReferenceType.Off) return ""; // return an invalid reference name
				return _refName;
			}
		}

		public double PRISecond
		{
			get
			{
				if(RefType == MireRia.PatternItemReferenceType.Off) return _offTimeDurationSec;
				return _PRISecond;
			}
			set
			{
				// Compares with the effective PRI, so setting an Off item to its own off time
				// returns quietly instead of throwing. Width is not checked here; ValidatePRI
				// reports a PRI shorter than the on time.
				if( value == PRISecond) return;

				if(RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoPRIForOfftime);
				}

				_PRISecond = value;

				SetDirty();
			}
		}

		public MireRia.JitterType JitterType
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return MireRia.JitterType.None;
				return EnumConverters.ToAPI(_timeJitter.NoiseType);
			}
			set
			{
				// Setting None on an Off item matches the getter and returns without throwing,
				// which Flat relies on.
				if(value == JitterType) return;
				
				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoJitterTypeForOfftime);
				}
				
				if( _timeJitter.NoiseType == EnumConverters.ToEngine(value)) return;
				_timeJitter.NoiseType = EnumConverters.ToEngine(value);
				SetDirty();
			}
		}

		public double JitterDevSecond
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 0.0;
				return _timeJitter.DeviationSec;
			}
			set
			{
				if(value == JitterDevSecond) return;
				
				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoJitterDevForOfftime);
				}

				if( _timeJitter.DeviationSec == value) return;
				_timeJitter.DeviationSec = value;
				SetDirty();
			}
		}


		public double FrequencyOffsetHz
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 0.0;
				return _freqOffset;
			}
			set
			{
				if(value == FrequencyOffsetHz) return;

				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoFreqOffsetForOfftime);
				}
	
				// valid condition ?
				if( value < HWLimit.FreqOffset_Min_Hz || value > HWLimit.FreqOffset_Max_Hz)
					throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.GetFrequencyOffsetOutofRangeStr(HWLimit.FreqOffset_Min_Hz, HWLimit.FreqOffset_Max_Hz));

				if( _freqOffset == value) return;
				_freqOffset = value;
				SetDirty();
			}
		}

		public double PhaseOffsetRad
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 0.0;
				return _phaseOffset_Rad;
			}
			set
			{
				if(value == PhaseOffsetRad) return;
				
				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoPhaseOffsetForOfftime);
				}
				
				// valid condition ?
				if( value < HWLimit.PhaseOffset_Min_rad || value > HWLimit.PhaseOffset_Max_rad)
					throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.GetPhaseOffsetOutofRangeStr(HWLimit.PhaseOffset_Min_rad, HWLimit.PhaseOffset_Max_rad));

				if( _phaseOffset_Rad == value) return;
				_phaseOffset_Rad = value;
				SetDirty();
			}
		}

		public double LinearScale
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 1.0;
				return _linearScale;
			}
			set
			{
				if(value == LinearScale) return;
				
				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoScaleForOfftime);
				}
				
				// Zero or negative scales are ignored silently, since they have no logarithmic dB
				// value.
				if(value <= 0.0 ) return;
				
				// The limits are expressed in dB power, so the linear value is converted before
				// checking.
				double dBValue = ArrayMath.ConvertToDBPower(value);
				
				// valid condition ?
				if( dBValue > HWLimit.PowerScale_Max_dB || dBValue < HWLimit.PowerScale_Min_dB)
					throw new SolleTix.Engine.Exceptions.InvalidParameterException(StringResource.GetAMStepAmpOutofRangeStr(HWLimit.PowerScale_Min_dB, HWLimit.PowerScale_Max_dB));

				if( _linearScale == value) return;
				_linearScale = value;
				SetDirty();
			}
		}

		public double ScaleDBPower
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 0;
				return ArrayMath.ConvertToDBPower(System.Math.Abs(_linearScale));
			}
			set
			{
				if(value == ScaleDBPower) return;
				
				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoScaleForOfftime);
				}
				
				// Routes through LinearScale, so the same hardware limits and dirty tracking
				// apply.
				this.LinearScale = ArrayMath.ConvertToLinearScaleFromDBPower(value);
			}
		}

		public bool EnablePulseGate
		{
			get
			{
				return _enablePulseGate;
			}
			set
			{
				_enablePulseGate = value;
			}
		}

		public int NRepeat
		{
			get
			{
				if( RefType == MireRia.PatternItemReferenceType.Off) return 1;
				return _nRepeat;
			}
			set
			{
				if(value == NRepeat) return;

				if( RefType == MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoNRepeatForOfftime);
				}
				// Counts below 1 are raised to 1.
				if(value < 1) value = 1;
				
				if( _nRepeat == value) return;

				_nRepeat = value;
				SetDirty();
			}
		}

		public double DurationSec
		{
			get
			{
				if(RefType==MireRia.PatternItemReferenceType.Off) return _offTimeDurationSec;
				// For pulse and pattern references the duration is the PRI times the repeat count,
				// e.g. 10 µs × 3 = 30 µs.
				return this.PRISecond * this.NRepeat;
			}
			set
			{
				if(value == DurationSec) return;

				// Only an Off item has a settable duration. The value goes through
				// OffTimeDurationSec, which clamps negatives to zero.
				if(RefType != MireRia.PatternItemReferenceType.Off)
				{
					throw new InvalidOperationException(StringResource.NoDurationForPulseAndPattern);
				}

				this.OffTimeDurationSec = value;
			}
		}

		public PulseGeneratorLibrary RefPulseLib
		{
			get
			{
				// Both library getters go through Parent and need it to be set.
				return Parent.RefPulseLibrary;
			}
		}

		public PatternLibrary RefPatternLib
		{
			get
			{
				return Parent.PatternLibrary;
			}
		}

		public PatternGenerator Parent
		{
			get
			{
				return _parent;
			}
		}

		public bool IsItemStart
		{
			get
			{
				return _itemStart;
			}
			set
			{
				_itemStart = value;
			}
		}

		public bool IsPatternStart
		{
			get
			{
				return _patternStart;
			}
			set
			{
				_patternStart = value;
			}
		}

		public bool	IsPulseStart
		{
			get
			{
				if(RefType == MireRia.PatternItemReferenceType.Pulse) return true;
				return false;
			}
		}

		internal PatternItem CreatePatternItem()
		{
			// Only flattened entries are accepted: a pulse reference with a single repeat, as
			// FlatPatternItemGenerators produces.
			if(RefType!=MireRia.PatternItemReferenceType.Pulse)
				throw new SolleTix.Engine.Exceptions.UnexpectedException(StringResource.ExpandedItemReferToPulse);
			
			if(NRepeat > 1)
				throw new SolleTix.Engine.Exceptions.UnexpectedException(StringResource.ExpandedItemNRepEqualTo1);

			Pulse p = RefPulseLib[RefName].RefPulseGenerator.CreatePulse();
			// A pulse wider than the PRI has its 100-to-100 range cut by the excess, e.g. 2 µs for
			// a 12 µs full width against a 10 µs PRI.
			if(p.FullWidthSecond > this.PRISecond)
			{
				p.Pulse100To100RangenSecond -= (p.FullWidthSecond-this.PRISecond);
			}
			
			// This entry's offsets are added to those the pulse generator produced; the scale adds
			// in dB.
			p.FreqOffsetHz += this.FrequencyOffsetHz;
			p.PhaseOffsetRad += this.PhaseOffsetRad;
			p.ScaleDBPower += this.ScaleDBPower;

			PatternItem item = new PatternItem();
			// The pulse must be assigned before the PRI, because the PRISecond setter checks the
			// value against OnTimePulse's width.
			item.RefPulse = p;
			item.PRISecond = this.PRISecond;
			item.PulseGateOn = true;
			item.IsItemStart = IsItemStart;
			item.IsPatternStart = IsPatternStart;

			return item;
		}

		internal PatternItem CreateLastItem(double minOfftime_Sec)
		{
			// A non-positive minimum needs neither the off-time check nor the jitter change.
			if(minOfftime_Sec <= 0.0) return this.CreatePatternItem();

			if(RefType!=MireRia.PatternItemReferenceType.Pulse)
				throw new SolleTix.Engine.Exceptions.UnexpectedException(StringResource.ExpandedItemReferToPulse);
			
			if(NRepeat > 1)
				throw new SolleTix.Engine.Exceptions.UnexpectedException(StringResource.ExpandedItemNRepEqualTo1);

			PulseGenerator gen = this.RefPulseLib[RefName].RefPulseGenerator;
			double width = this.EstObjectFullWidthSec;

			double offtime = this.PRISecond - width;
			// Rounding to 12 decimals, i.e. picoseconds, lets an off time equal to the minimum
			// pass despite floating error. For example, PRI 10 µs, width 8 µs and minimum 2 µs
			// give zero and pass.
			if( System.Math.Round(offtime - minOfftime_Sec, 12) < 0.0)
				throw new SolleTix.Engine.Exceptions.VerificationException( StringResource.GetLastPulseOfftimeShortStr(minOfftime_Sec) );
			// by removing the width jitter the shape width should be unchanged
			double firstItemWidthJitterOrg = gen.ShapeGenerator.WidthJitterDevSec;
			// This changes the shared pulse generator, so the original deviation must be written
			// back once the item is built.
			gen.ShapeGenerator.WidthJitterDevSec = 0.0;
			PatternItem patternItem = this.CreatePatternItem();
			gen.ShapeGenerator.WidthJitterDevSec = firstItemWidthJitterOrg;
			return patternItem;
		}

        public bool IsRefNameValid
		{
			get
			{
				// The name must resolve and must not lead back to the pattern that owns this item;
				// HasCircularReference is read only after the name resolves.
				return this.RefNameExist && !this.HasCircularReference;
			}
		}

        public bool RefNameExist
        {
            get
            {
                // Off references have no name to resolve and count as existing.
                if (RefType == MireRia.PatternItemReferenceType.Pulse)
                {
                    return RefPulseLib.HasPulse(RefName);
                }
                if (RefType == MireRia.PatternItemReferenceType.Pattern)
                {
                    if (RefPatternLib.HasPatternGenerator(RefName)==false) return false;
                }
                return true;
            }
        }

        public bool HasCircularReference
        {
            get
            {
                if (RefType != MireRia.PatternItemReferenceType.Pattern) return false;
                // A loop exists when the referenced pattern contains a pattern element named after
                // this item's parent pattern.
                return this.RefPatternLib[this.RefName].ContainElement(MireRia.PatternItemReferenceType.Pattern, this.Parent.Name);
            }
        }

		public void SetReference(MireRia.PatternItemReferenceType refType, string refName)
		{
			// Returns early when nothing changes. Names compare case-insensitively, and an Off
			// item stays unchanged whatever name is passed.
			if(_refType == refType && refType == MireRia.PatternItemReferenceType.Off) return;
			if(_refType == refType && string.Compare(_refName, refName, true)==0) return;

			SetDirty();

			// Without a parent the fields are set directly, so switching to Off here does not
			// carry the duration over.
			if(this.Parent==null)
			{
				_refType = refType;
				_refName = refName;
				return;
			}

			if(refType == MireRia.PatternItemReferenceType.Pulse)
			{
				_refType = refType;
				_refName = refName;
				return;
			}

			if(refType == MireRia.PatternItemReferenceType.Pattern)
			{
				_refType = refType;
				_refName = refName;
				return;
			}
			if(refType == MireRia.PatternItemReferenceType.Off)
			{
				if(refType==_refType) return;
				// DurationSec is read before the type changes, so the total length is kept: a 10
				// µs PRI with 3 repeats becomes a 30 µs off time. The old name stays in _refName,
				// but RefName hides it.
				this.OffTimeDurationSec = this.DurationSec;
				_refType = refType;
			}
		}
		#endregion

		/// <summary>
		/// Adds time after the item: to the duration of an off time, else to the PRI
		/// </summary>
		internal void AddTimeAfter(double seconds)
		{
			// Negative amounts shorten the item, and an Off duration is clamped at zero.
			if(RefType == MireRia.PatternItemReferenceType.Off)
				DurationSec += seconds;
			else
				PRISecond += seconds;
		}

		internal void DetachedFromPatternGenerator()
		{
			_parent = null;
		}

		#region ISupportVerifySignal Member

		public void VerifySignal(VerifyResultCollection result, SignalProperties sigProp)
		{
			// Skips objects the result collection reports as already verified.
			if(result.IsObjectVerified(this)) return;

			ValidateRef(result, sigProp);
			ValidatePRI(result, sigProp);
			ValidateNRepeat(result, sigProp);
			
			// Recurses into the referenced pulse or pattern only when the name resolves;
			// ValidateRef has already reported a missing one.
			if(RefType == MireRia.PatternItemReferenceType.Pulse && RefPulseLib.HasPulse(RefName))
			{
				RefPulseLib[RefName].VerifySignal(result, sigProp);
			}

			if(RefType == MireRia.PatternItemReferenceType.Pattern && this.RefPatternLib.HasPatternGenerator(RefName))
			{
				RefPatternLib[RefName].VerifySignal(result, sigProp);
			}
		}
		#endregion

		public double EstWidth
		{
			get
			{
				// For an Off item this equals the off duration, because PRISecond returns it and
				// NRepeat is 1.
				return this.PRISecond * this.NRepeat;
			}
		}

		public double NorminalPosition_Sec
		{
			get
			{
				// if no parent, return 0;
				if(Parent==null) return 0.0;
				// A locked item keeps its captured position, whatever the parent's layout would
				// give.
				if(_lockPos) return _absPos;
				return Parent.GetPosition_Sec(this);
			}
			set
			{
				// should not implement this
				throw new SolleTix.Engine.Exceptions.FunctionNotImplementedException("NorminalPosition_Sec");
			}
		}

		public bool LockPosition
		{
			get
			{
				return _lockPos;
			}
			set
			{
				// if this item does not has a parent, ignore set value
				if(Parent == null) return;
				// if no setting change, return;
				if(LockPosition==value) return;

				_lockPos = value;

				// The position is snapshotted from the parent when locking.
				if(LockPosition)
				{
					// if locked, we should get the locked position first
					_absPos = Parent.GetPosition_Sec(this);
				}
			}
		}
		public PatternItemGenerator[] FlatPatternItemGenerators()
		{
			// Flat yields NRepeat single-repeat copies with jitter already folded into their PRIs.
			PatternItemGenerator[] tmp = this.Flat();
			ArrayList list = new ArrayList();
			if(RefType == MireRia.PatternItemReferenceType.Pattern)
			{
				PatternGenerator refPatternGen = RefPatternLib[RefName];
				for(int i=0; i<tmp.Length; i++)
				{
					PatternItemGenerator tmpItem = tmp[i];

					double linearScale = tmpItem.LinearScale;
					double offset = tmpItem.FrequencyOffsetHz;
					double phase = tmpItem.PhaseOffsetRad;
				
					// Flattened anew for each copy, because the loop below changes the returned
					// objects, so each copy needs its own set.
					PatternItemGenerator[] tmp2 = refPatternGen.FlatPatternItemGenerators();
					foreach(PatternItemGenerator itm in tmp2)
					{
						// Off items are skipped because their setters throw. The other items go
						// through property setters, so a combined scale or offset outside the
						// hardware limits throws.
						if(itm.RefType == MireRia.PatternItemReferenceType.Off) continue;
						itm.LinearScale *= linearScale;
						itm.FrequencyOffsetHz += offset;
						itm.PhaseOffsetRad += phase;
					}

					if(tmp2.Length < 1) continue;
					tmp2[0].IsPatternStart = true;
					// Pads the last expanded item so the block fills the copy's PRI: a 50 µs PRI
					// around a 40 µs pattern adds 10 µs.
					tmp2[tmp2.Length-1].AddTimeAfter(tmpItem.PRISecond-refPatternGen.EstWidth_Second);
					list.AddRange(tmp2);
				}
				return (PatternItemGenerator[])list.ToArray(typeof(PatternItemGenerator));
			}
			// Non-pattern references return the copies from Flat as they are.
			return tmp;
		}
		
		private PatternItemGenerator[] Flat()
		{
			PatternItemGenerator[] tmp = new PatternItemGenerator[this.NRepeat];
			for(int i=0; i<tmp.Length; i++)
			{
				// Each copy has its jitter cleared, so it is not jittered again when flattened
				// later. For an Off item both setters return early, because 1 and None already
				// match its getters.
				tmp[i] = new PatternItemGenerator(this.Parent, this);
				tmp[i].NRepeat = 1;
				tmp[i].JitterType= MireRia.JitterType.None;
			}

			// Jitter is spread across the copies while EstWidth fixes the total length.
			if(this.JitterType != MireRia.JitterType.None && this.JitterDevSecond != 0)
				ApplyJitter(ref tmp, EnumConverters.ToEngine(JitterType), JitterDevSecond, this.EstWidth);
			
			return tmp;
		}

		private void ApplyJitter(ref PatternItemGenerator[] items, TimeJitter.JitterType jitterType, double dev, double fixedSize)
		{
			// A single item has no boundary to move.
			if(items.Length<=1) return;
			TimeJitter jitter = new TimeJitter();
			jitter.NoiseType = jitterType;
			jitter.DeviationSec = dev;
			
			double sum = 0;
			
			// we don't jitter the first one
			for(int i=1; i<items.Length; i++)
			{
				// The bounds keep both neighbours at least as long as their on time: minus is the
				// earlier item's off time negated, and plus is the later item's off time.
				double minus = -(items[i-1].PRISecond-items[i-1].EstObjectFullWidthSec);
				double plus = items[i].PRISecond - items[i].EstObjectFullWidthSec;

				double d = jitter.GetNextValueSec();
				if(d < minus) d = minus;
				else if(d > plus) d = plus;

				// Moving the shared boundary by d shifts time between the two items and keeps
				// their sum.
				items[i-1].PRISecond += d;
				items[i].PRISecond -= d;
				sum += items[i-1].PRISecond;
			}

			// The last PRI absorbs rounding so the total equals fixedSize. With three 10 µs items
			// of 4 µs width, fixedSize 30 µs, and draws d = 2 then d = -1, the PRIs become 12, 7
			// and 30 - 19 = 11 µs.
			items[items.Length-1].PRISecond = fixedSize - sum;
		}

		public double EstObjectFullWidthSec
		{
			get
			{
				// Off items have no on time and give 0; a pattern reference uses the pattern's
				// estimated width.
				if(RefType == MireRia.PatternItemReferenceType.Pulse)
				{
					return RefPulseLib[RefName].RefPulseGenerator.EstFullWidth_Second;
				}
				if(RefType == MireRia.PatternItemReferenceType.Pattern)
				{
					return RefPatternLib[RefName].EstWidth_Second;
				}
				return 0.0;
			}
		}

		public double EstWidth6DB_Sec
		{
			get
			{
				if(RefType == MireRia.PatternItemReferenceType.Pulse)
				{
					return RefPulseLib[RefName].RefPulseGenerator.Est6DBWidth_Second;
				}
				if(RefType == MireRia.PatternItemReferenceType.Pattern)
				{
					// For a pattern reference the 6 dB width is the pattern's full estimated
					// width, the same as EstObjectFullWidthSec.
					return RefPatternLib[RefName].EstWidth_Second;
				}
				return 0.0;
			}
		}

		#region private methods - support VerifySignal
		private void ValidatePRI(VerifyResultCollection result, SignalProperties sigProp)
		{
			try
			{
				// Allows a 1E-12 s shortfall for rounding.
				if(this.PRISecond - this.EstObjectFullWidthSec < -1E-12)
				{
					result.Add(new VerifyResultItem_PatternItem( this,
						Parent.IndexOf(this),
						Parent.Name,
						StringResource.PRIShorterThanOnTime));
				}
			}
			catch
			{
				//if this object does not has its parent, ignore following action
			}
		}
		
		private void ValidateRef(VerifyResultCollection result, SignalProperties sigProp)
		{
			// Each problem adds one result carrying this item's index in its parent, so a parent
			// is required here.
			if(RefType == MireRia.PatternItemReferenceType.Pulse && RefPulseLib.HasPulse(RefName)==false)
			{
				result.Add(new VerifyResultItem_PatternItem(
					this,
					Parent.IndexOf(this),
					Parent.Name,
					"Invalid Pulse Reference: " + RefName));
			}
			if(RefType == MireRia.PatternItemReferenceType.Pattern)
			{
				if(RefPatternLib.HasPatternGenerator(RefName)==false)
				{
					result.Add(new VerifyResultItem_PatternItem(
						this,
						Parent.IndexOf(this),
						Parent.Name,
						"Invalid Pattern Reference: " + RefName));
				}
				else if(RefPatternLib[RefName].ContainElement(MireRia.PatternItemReferenceType.Pattern, Parent.Name))
				{					
					result.Add(new VerifyResultItem_PatternItem(
						this,
						Parent.IndexOf(this),
						Parent.Name,
						"Invalid Pattern Reference: " + RefName + ". Circular Reference Detected"));
				}
			}
		}

		private void ValidateJitter(VerifyResultCollection result, SignalProperties sigProp)
		{
		}

		private void ValidateNRepeat(VerifyResultCollection result, SignalProperties sigProp)
		{
		}
		#endregion

		private double OffTimeDurationSec
		{
			get
			{
				return _offTimeDurationSec;
			}
			set
			{
				// Negative durations are clamped to zero.
				if(value < 0.0) value = 0.0;
				_offTimeDurationSec = value;
			}
		}
	}
}
