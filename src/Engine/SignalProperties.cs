/*
 * Holds the persisted source settings of a signal: sampling rate, carrier frequency, output power
 * and its split into step attenuation and ALC level, filter and modulator settings, and the event
 * carried by each of the four marker outputs. Setters check hardware limits first, return early on
 * an unchanged value, and otherwise call SetDirty. Amplitude, attenuation and ALC level are kept
 * tied by ALC level = amplitude + attenuation. With attenuator hold on, the attenuation stays
 * fixed; otherwise CalcALC picks it.
 */
using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	[Serializable]
	public class SignalProperties: PBPersist, ISerializable
	{
		public enum MarkerType
		{
			None					= 0,
			Pulse					= 1,
			PulseGate				= 2,
			SignalStart				= 3,
			PulseGate_Internal		= 4,
		}

		#region local property states for Rf Source panel
		private int _randomSeed = 0;
		private double _samplingRateHz = 100E+6;
		private double _frequencyHz = 1E+9;
		private double _amplitudeDBm = 0.0;
		private bool _ALCActive = true;
		private bool _ALCHold = false;
		private double _attenuationdB = 0.0;
		private double _alcLeveldBm = 0.0;
		private string _description = "";
		private double _baseBandFilter = 40E+6;
		private double _modAttenuationDB = 10;
		#endregion

		// the public setting for Pulse Modulation Panel
		private bool _markerPolarityPos = true;
		private bool _pulseModulatorOn = true;
		/// <summary>
		/// The default table is M1 SignalStart, M2 PulseGate, M3 Pulse, M4 internal gate. The
		/// sequence writer removes SignalStart outputs from its flag, giving M2M3M4 by default.
		/// </summary>
		private MarkerType _event1 = MarkerType.SignalStart;
		private MarkerType _event2 = MarkerType.PulseGate;
		private MarkerType _event3 = MarkerType.Pulse;
		private MarkerType _event4 = MarkerType.PulseGate_Internal;
		private bool _allNarrowPulse = false;

		internal SignalProperties()
		{
		}

		internal SignalProperties( SignalProperties copy )
		{
			Copy( copy );
		}

		#region ISerializable Members
		/// <summary>
		/// The constructor is used for deseralization process.
		/// Copies the restored values to the member fields of the current item.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SignalProperties(SerializationInfo info,StreamingContext context)
		{
			// Values are read in order under a catch-all. A missing or unreadable entry leaves
			// that field and every later field at its default, while earlier fields keep their
			// restored values. The random seed and the narrow-pulse flag are never restored.
			try
			{
				_samplingRateHz = info.GetDouble("Sampling Rate Hz");
				_frequencyHz = info.GetDouble("Frequency Hz");
				_amplitudeDBm = info.GetDouble("Amplitude dBm");
				_ALCActive = info.GetBoolean("ALC Active");
				_ALCHold = info.GetBoolean("ALC Hold");
				_attenuationdB = info.GetDouble("Attenuation dB");
				_alcLeveldBm = info.GetDouble("ALC Level dBm");
				_description = info.GetString("Comment");
				_baseBandFilter = info.GetDouble("Baseband Filter");
				_modAttenuationDB = info.GetDouble("Mod Attenuation dB");
				_markerPolarityPos = info.GetBoolean("Marker Polarity Positive");
				_pulseModulatorOn = info.GetBoolean("Pulse Modulation On");
				_event1 = (MarkerType)info.GetValue("Event1", typeof(MarkerType));
				_event2 = (MarkerType)info.GetValue("Event2", typeof(MarkerType));
				_event3 = (MarkerType)info.GetValue("Event3", typeof(MarkerType));
				_event4 = (MarkerType)info.GetValue("Event4", typeof(MarkerType));
			}
			catch
			{
			}
		}


		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes every field that the deserializing constructor reads, under the same names.
			// The random seed and the narrow-pulse flag are not saved.
			info.AddValue("Sampling Rate Hz", _samplingRateHz);
			info.AddValue("Frequency Hz", _frequencyHz);
            info.AddValue("Amplitude dBm", _amplitudeDBm);
			info.AddValue("ALC Active",	_ALCActive);
			info.AddValue("ALC Hold", _ALCHold); 
			info.AddValue("Attenuation dB", _attenuationdB);
			info.AddValue("ALC Level dBm", _alcLeveldBm);
			info.AddValue("Comment",	_description );
			info.AddValue("Baseband Filter",	_baseBandFilter );
			info.AddValue("Mod Attenuation dB", _modAttenuationDB);
			info.AddValue("Marker Polarity Positive", _markerPolarityPos);
			info.AddValue("Pulse Modulation On",	_pulseModulatorOn);

			info.AddValue("Event1", _event1);
			info.AddValue("Event2", _event2);
			info.AddValue("Event3", _event3);
			info.AddValue("Event4", _event4);
		}
		#endregion ISerializable Members

		#region property getter/setters
		public double SamplingRateHz
		{
			get {return _samplingRateHz; }
			set 
			{
				verifySamplingRate( value );
				if( _samplingRateHz == value ) return;
				_samplingRateHz = value;
				SetDirty();
			}
		}

		public string Description
		{
			get{ return _description; }
			set
			{
				// Marks dirty even when the text is unchanged.
				_description = value;
				SetDirty();
			}
		}

		public double FrequencyHz
		{
			get {return _frequencyHz; }
			set
			{
				verifyFrequency(value);
				if( _frequencyHz == value ) return;
				_frequencyHz = value;
				SetDirty();
			}
		}

		public double AmplitudeDBm
		{
			get {return _amplitudeDBm;}
			set 
			{
				verifyAmplitude(value);
				if( _amplitudeDBm == value ) return;
				// With the attenuator held, the attenuation stays and the ALC level follows the
				// new amplitude, which must stay within limits. Otherwise CalcALC writes a new
				// attenuation straight into the field and returns the matching ALC level.
				double newALCLevel = 0.0;
				if( AttenuatorHold )
				{
					newALCLevel = _attenuationdB + value;
					verifyALCLevel(newALCLevel);
				}
				else
				{
					 CalcALC(value, out _attenuationdB, out newALCLevel);
				}
				_amplitudeDBm = value;
				_alcLeveldBm = newALCLevel;
				SetDirty();
			}
		}

		public bool ALCActive
		{
			get {return _ALCActive;}
			set 
			{ 
                if (_ALCActive == value) return;
                _ALCActive = value; SetDirty();
            }
		}

		public bool AttenuatorHold
		{
			get {return _ALCHold;}
			set 
			{ 
                if (_ALCHold == value) return;
                _ALCHold = value; SetDirty();
            }
		}

		public double Attenuation
		{
			get {return _attenuationdB;}
			set 
			{
				verifyAttenuation(value);
                // Snaps to the nearest multiple of 5 after the range check, with ties going to the
                // even multiple: 12 gives 10, 13 gives 15, 12.5 gives 10. The ALC level stays and
                // the amplitude absorbs the change, so a 10 dBm ALC level with 20 dB gives -10
                // dBm.
                value = Math.Round(value / 5) * 5;
				if( _attenuationdB == value ) return;
				double newAmplitude = _alcLeveldBm - value;
				verifyAmplitude(newAmplitude);
				_amplitudeDBm = newAmplitude;
 				_attenuationdB = value;
				SetDirty();
			}
		}

		public double ALCLeveldBm
		{
			get {return _alcLeveldBm;}
			set 
			{
				// Only allowed while the attenuator is held. The attenuation stays, and the
				// amplitude moves by the same step as the level.
				if(!AttenuatorHold)
				{
					throw new SolleTix.Engine.Exceptions.InvalidOperationException("Can not set ALC Level When Attenuation Hold is Off");
				}
				verifyALCLevel(value);
				if( _alcLeveldBm == value ) return;
				double newAmplitude=value - _attenuationdB;
				verifyAmplitude(newAmplitude);
				_alcLeveldBm = value;
				_amplitudeDBm = newAmplitude;
				SetDirty();
			}
		}

		public bool PulseModulatorOn
		{
			get {return _pulseModulatorOn;}
			set 
			{
                if (_pulseModulatorOn == value) return;
				_pulseModulatorOn = value;
				SetDirty();
			}
		}

		public bool MarkerPolarityPos
		{
            get { return _markerPolarityPos; }
			set 
			{
                if (_markerPolarityPos == value) return;
				_markerPolarityPos = value;
				SetDirty();
			}
		}

		public double BasebandFilerHz
		{
			get {return _baseBandFilter;}
			set
			{
                if (_baseBandFilter == value) return;
                _baseBandFilter = value; 
                SetDirty();
            }
		}

		public double ModAttenuation
		{
			get {return _modAttenuationDB;}
			set 
			{
				verifyModAttenuation(value);
                if (_modAttenuationDB == value) return;
                _modAttenuationDB = value;
				SetDirty();
			}
		}

		public MarkerType MarkerTypeEvent1
		{
			get {return _event1;}
			set 
			{
                if (_event1 == value) return;
                _event1 = value; 
                SetDirty();
            }
		}

		public MarkerType MarkerTypeEvent2
		{
			get {return _event2;}
			set 
			{ 
                if (_event2 == value) return;
                _event2 = value;
                SetDirty();
            }
		}

		public MarkerType MarkerTypeEvent3
		{
			get {return _event3;}
			set 
			{ 
                if (_event3 == value) return;
                _event3 = value;
                SetDirty();
            }
		}

		public MarkerType MarkerTypeEvent4
		{
            // Read-only here; its value changes only through Copy or deserialization.
            get { return _event4; }
		}

		public MarkerType[] MarkerTable
		{
			get
			{
				// Builds a new four-entry array on each read, with index 0 for M1 through index 3
				// for M4. The sequence writer and the marker placement both read it in this order.
				MarkerType[] markers = new MarkerType[4];

				markers[0]	= this.MarkerTypeEvent1;
				markers[1]	= this.MarkerTypeEvent2;
				markers[2]	= this.MarkerTypeEvent3;
				markers[3]	= this.MarkerTypeEvent4;

				return markers;
			}
		}		

		public int HasMarker( MarkerType markerType )
		{
			// Returns the 1-based number of the first output carrying that type, or -1 when none
			// does.
			if( MarkerTypeEvent1 == markerType )
				return 1;
			else if( MarkerTypeEvent2 == markerType )
				return 2;
			else if( MarkerTypeEvent3 == markerType )
				return 3;
			else if( MarkerTypeEvent4 == markerType )
				return 4;
			else
				return -1;
		}

		/// <summary>
		/// Both marker-enable flags are fixed at false.
		/// </summary>
		public bool ItemMarkerEnabled
		{
			get
			{
				return false;
			}
		}

		public bool PatternMarkerEnabled
		{
			get
			{
				return false;
			}
		}

		public bool AllNarrowPulses
		{
			get { return _allNarrowPulse; }
			set { _allNarrowPulse = value;}
		}
		#endregion

		public void Copy( SignalProperties copy )
		{
			// Sampling rate and frequency go through their setters and are range-checked. Every
			// other value is copied straight into its field without checks. The random seed and
			// the narrow-pulse flag are not copied, and the result is always marked dirty.
			this.SamplingRateHz = copy.SamplingRateHz;
			this.FrequencyHz = copy.FrequencyHz;
			this._amplitudeDBm = copy._amplitudeDBm;
			this._ALCActive = copy._ALCActive;
			this._ALCHold = copy._ALCHold;
			this._alcLeveldBm = copy._alcLeveldBm;
			this._attenuationdB = copy._attenuationdB;
			this._baseBandFilter = copy._baseBandFilter;
			this._description = copy._description;
			this._event1 = copy._event1;
			this._event2 = copy._event2;
			this._event3 = copy._event3;
			this._event4 = copy._event4;
			this._modAttenuationDB = copy._modAttenuationDB;
			this._markerPolarityPos = copy._markerPolarityPos;
			this._pulseModulatorOn = copy._pulseModulatorOn;
			this.SetDirty();
		}

		public int RandomSeed
		{
			get {return _randomSeed;}
		}

		#region Verifiers
		private void verifyModAttenuation(double value)
		{
			if ( value < HWLimit.ModAttenuator_Min || value > HWLimit.ModAttenuator_Max)
				throw new InvalidParameterException(StringResource.GetModAttenOutofRangeStr(HWLimit.ModAttenuator_Min, HWLimit.ModAttenuator_Max));
		}

		private void verifyAttenuation(double value)
		{
			if ( value < HWLimit.Attenuator_Min || value > HWLimit.Attenuator_Max)
				throw new InvalidParameterException(StringResource.GetALCAttenOutofRangeStr(HWLimit.Attenuator_Min, HWLimit.Attenuator_Max));
		}

		private void verifyALCLevel(double value)
		{
			// The exception carries the bound that was crossed, minimum or maximum.
			if( value < HWLimit.ALCLevel_Min )
				throw new ALCLevelOverRangeException(HWLimit.ALCLevel_Min, StringResource.GetALCLevelOutofRangeStr(HWLimit.ALCLevel_Min, HWLimit.ALCLevel_Max ));
			if( value > HWLimit.ALCLevel_Max) 
				throw new ALCLevelOverRangeException(HWLimit.ALCLevel_Max, StringResource.GetALCLevelOutofRangeStr(HWLimit.ALCLevel_Min, HWLimit.ALCLevel_Max ));
		}

		private void verifyFrequency(double value)
		{
			if ( value < HWLimit.Frequency_Min || value > HWLimit.Frequency_Max)
				throw new InvalidParameterException(StringResource.GetFrequencyOutofRangeStr(HWLimit.Frequency_Min, HWLimit.Frequency_Max));
		}

		private void verifyAmplitude(double value)
		{
			if ( value < HWLimit.Amplitude_Min || value > HWLimit.Amplitude_Max)
				throw new InvalidParameterException(StringResource.GetAmpliduteOutofRangeStr(HWLimit.Amplitude_Min, HWLimit.Amplitude_Max));
		}

		private void verifySamplingRate(double value)
		{
			if ( value < HWLimit.ArbSamplingRate_Min || value > HWLimit.ArbSamplingRate_Max)
				throw new InvalidParameterException(StringResource.GetSamplingRateOutofRangeStr(HWLimit.ArbSamplingRate_Min, HWLimit.ArbSamplingRate_Max));
		}
		#endregion

		private void CalcALC( double amplitude, out double attenuation, out double alcLevel )
		{
			verifyAmplitude(amplitude);
			// Picks the smallest number of 5 dB steps whose attenuation brings the ALC level to at
			// least 0, then adds one step when that level is 3 or less, so an unclamped level
			// lands in (3, 8]. Amplitude -12: ceil(2.4)=3 steps gives level 3, bumped to 4 steps,
			// 20 dB, level 8. Amplitude -16: 4 steps, 20 dB, level 4.
			int stateNum = (int)Math.Ceiling(-amplitude/5); 
			alcLevel = stateNum * 5 + amplitude;
			if( alcLevel <= 3 )
			{
				stateNum++;
				alcLevel = alcLevel + 5;
			}
			attenuation = stateNum * 5;
			// After clamping to the attenuator range, the ALC level is recomputed from the clamped
			// attenuation, so it can fall outside that window.
			if( attenuation > HWLimit.Attenuator_Max )
				attenuation = HWLimit.Attenuator_Max;
			if( attenuation < HWLimit.Attenuator_Min )
				attenuation = HWLimit.Attenuator_Min;
			alcLevel = amplitude + attenuation;
		}
	}
}
