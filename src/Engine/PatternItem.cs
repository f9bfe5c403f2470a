/*
 * Describes one expanded step of a pattern: a Pulse plus the repetition interval (PRI) that sets
 * when the next step starts, with gate and start flags. The off time is never stored. It is
 * derived as PRI minus the pulse's full width, and the PRI setter refuses values that would make
 * it negative.
 */
namespace SolleTix.Engine
{
	internal class PatternItem
	{
		double			_pri			= 0.0e-6;
		Pulse			_pulse			= null;

		bool			_pulseGateOn	= true;
		bool			_itemStart		= false;
		
		bool			_patternStart	= false;

		#region internal constructors/destructors

		public PatternItem()
		{
			_pulse = new Pulse();
			
			// The default PRI is ten times the default pulse's 6 dB width, which leaves room for
			// an off time after the pulse.
			_pri = 10.0 * (_pulse.PulseWidth6DB_Sec);
		}

		public PatternItem(PatternItem copy)
		{
			Copy(copy);
		}

		public void Copy(PatternItem copy)
		{
			// Builds a new Pulse from the source's pulse, so the two items hold different Pulse
			// objects.
			this._pulse			= new Pulse(copy._pulse);
			this._pri			= copy.PRISecond;
			this._pulseGateOn	= copy.PulseGateOn;
			this._itemStart		= copy.IsItemStart;
			this._patternStart	= copy.IsPatternStart;
		}

		public bool IsEqualTo(PatternItem target)
		{
			// check PRI
			if(_pri != target._pri) return false;
			if(!RefPulse.IsEqualTo(target.RefPulse)) return false;
			return true;
		}
		#endregion

		#region internal properties
		public Pulse OnTimePulse
		{
			get
			{
				return _pulse;
			}
		}

		public double OffTimeSecond
		{
			get
			{
				return this.PRISecond - OnTimePulse.FullWidthSecond;
			}
		}

		public double PRISecond
		{
			get
			{
				return _pri;
			}
			set
			{
				// valid condition?
				if(value - OnTimePulse.FullWidthSecond < -1E-12)
				{
					throw new SolleTix.Engine.Exceptions.InvalidParameterException("Invalid reptition interval");
				}
				_pri = value;
			}
		}

		public Pulse RefPulse
		{
			get
			{
				return _pulse;
			}
			set
			{
				_pulse = value;
			}
		}

		public bool PulseGateOn
		{
			get
			{
				return _pulseGateOn;
			}
			set
			{
				_pulseGateOn = value;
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
				return this._patternStart;
			}
			set
			{
				this._patternStart = value;
			}
		}

		public bool	IsPulseStart
		{
			get
			{
				if(RefPulse!=null) return true;
				return false;
			}
		}
		#endregion
	}
}
