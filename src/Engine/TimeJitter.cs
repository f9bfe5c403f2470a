/*
 * Produces random time offsets in seconds by scaling a noise source by a deviation; a null source
 * means zero jitter. The jitter type is not stored separately but read back from the runtime type
 * of the source.
 */
using System;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	/// <summary>
	/// This class defines how time errors will be injected to generated waveform.
	/// It's a helper class.
	/// </summary>
	[Serializable]
	internal class TimeJitter
	{
		#region Member data
		private NoiseSource _jitterSource;
		private double _deviationSec;
		#endregion
		#region Constructor
		public TimeJitter()
		{
			// Setting NoiseType below replaces this Gaussian source with null, so a new jitter
			// starts with no jitter.
			Source=new Noise_Gaussian();
			DeviationSec=0.0;
			this.NoiseType=JitterType.NoJitter;
		}
		#endregion

		#region System enums
		public enum JitterType
		{
			NoJitter=0,
			Gaussian=1,
			Uniform=2
		}
		#endregion
		#region Exposed properties
		public TimeJitter.JitterType NoiseType
		{
			get
			{
				if (Source==null)
					return JitterType.NoJitter;
				Type type=Source.GetType();
				if (type==typeof(Noise_Gaussian))
					return JitterType.Gaussian;
				if (type==typeof(Noise_Uniform))
					return JitterType.Uniform;
				throw new Exceptions.InvalidJitterEnumValueException();
			}
			set
			{
				switch (value)
				{
					case JitterType.Gaussian:
						Source=new Noise_Gaussian();
						break;
					case JitterType.Uniform:
						Source=new Noise_Uniform();
						break;
					case JitterType.NoJitter :
						Source=null;
						break;
					default:
						throw new Exceptions.InvalidJitterEnumValueException();
				}
			}
		}
		/// <summary>
		/// In Seconds
		/// </summary>
		public double DeviationSec
		{
			get
			{
				return _deviationSec;
			}
			set
			{
				_deviationSec=value;
			}
		}
		public void Copy(TimeJitter copy)
		{
			this._deviationSec=copy._deviationSec;
			// Assigns the reference, so both jitters then draw from the same noise source object.
			this._jitterSource=copy._jitterSource;
		}
		public double GetNextValueSec()
		{
			if (Source==null) return 0.0;
			// For example, a deviation of 0.002 with a uniform source, whose Next lies in [-1, 1),
			// gives offsets in [-0.002, 0.002).
			return this.DeviationSec*Source.Next;
		}
		#endregion
		#region Private properties
		private NoiseSource Source
		{
			get
			{
				return _jitterSource;
			}
			set
			{
				_jitterSource=value;
			}
		}
		#endregion
	}

}
