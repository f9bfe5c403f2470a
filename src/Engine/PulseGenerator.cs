/*
 * Defines a pulse as an envelope generator paired with an optional IQ modulator, and creates Pulse
 * objects from that pair. Both parts are serialized under the keys "Modulation" and "Envelope",
 * and any failure while reading them restores the defaults. Setters mark the object dirty only
 * when a different instance is assigned. The dirty check and cleaning both reach both children.
 * Clone makes a new instance and copies both parts by cloning them.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace SolleTix.Engine
{
	/// <summary>
	/// Pulse and Modlation setup 
	/// </summary>
	[Serializable]
	public class PulseGenerator :PBPersist, ISerializable
	{
		public PulseGenerator()
		{
			// A new generator starts with a trapezoidal envelope and no modulation.
			_envelopeGenerator= new EnvelopeGenerator_Trapezoidal();
			_modulator=null;
		}
		#region ISerializable Members

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public PulseGenerator(SerializationInfo info, StreamingContext context)
		{
			// If reading either value fails, both parts are reset, so even a modulator that was
			// read is discarded.
			try
			{
				_modulator=(IQModulator)info.GetValue("Modulation",typeof(IQModulator));
				_envelopeGenerator=(EnvelopeGenerator)info.GetValue("Envelope",typeof(EnvelopeGenerator));
			}
			catch
			{
				_envelopeGenerator=new EnvelopeGenerator_Trapezoidal();
				_modulator=null;
			}
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Modulation",_modulator);
			info.AddValue("Envelope",_envelopeGenerator);
		}

		#endregion
	
		#region Public Properties
		/// <summary>
		/// Pulse generator
		/// </summary>
		public virtual EnvelopeGenerator ShapeGenerator
		{
			set
			{
				// The check is by reference, so assigning the current instance again does not mark
				// the object dirty.
				if (_envelopeGenerator==value) return;
				_envelopeGenerator=value;
				SetDirty();
			}
			get{return _envelopeGenerator;}
		}
		private EnvelopeGenerator _envelopeGenerator;

		/// <summary>
		/// Modulation
		/// </summary>
		public virtual IQModulator Modulation
		{
			set
			{
				if (_modulator==value) return;
				_modulator=value;
				SetDirty();
			}
			get{return _modulator;}
		}
		private IQModulator _modulator;

		/// <summary>
		/// Estimated width of pulse, 
		/// this is the -DB width during AWG hold mode
		/// </summary>
		public double EstFullWidth_Second
		{
			// Both width estimates come straight from the envelope generator.
			get{return ShapeGenerator.EstFullWidth_Second;}
		}

		/// <summary>
		/// Estimated 6dB width
		/// </summary>
		public double Est6DBWidth_Second
		{
			get {return ShapeGenerator.Est6DBWidth_Second;}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// copy this from a source
		/// </summary>
		/// <param name="copy"></param>
		public void Copy(PulseGenerator copy)
		{
			//Copy EnvelopeGenerator
			_envelopeGenerator=copy.ShapeGenerator.Clone();

			//Copy Modulator
			if (copy.Modulation==null)
			{
				// The envelope is written to the field without marking dirty, while the modulator
				// goes through the property and marks dirty when it changes.
				this.Modulation=null;
			}
			else
			{
				this.Modulation=copy.Modulation.Clone();
			}
		}

		/// <summary>
		/// Clone an instance 
		/// </summary>
		/// <returns></returns>
		public PulseGenerator Clone()
		{
			PulseGenerator _clone=new PulseGenerator();
			_clone.Copy(this);
			return _clone;
		}

		#endregion

		/// <summary>
		/// Create a pulse
		/// </summary>
		/// <returns></returns>
		internal Pulse CreatePulse()
		{
			// The pulse gets a newly built envelope and the modulator object itself rather than a
			// clone; frequency offset, power scale and phase offset all start at zero.
			Pulse _pulse=new Pulse(ShapeGenerator.CreateEnvelope(),Modulation);
			_pulse.FreqOffsetHz=0;
			_pulse.ScaleDBPower=0;
			_pulse.PhaseOffsetRad=0;
			return _pulse;
		}

		protected override bool IsAnyChildDirty()
		{
			if (base.IsAnyChildDirty()) return true;
			// A missing modulator or envelope counts as clean.
			if (_modulator!=null && _modulator.IsDirty) return true;
			if (_envelopeGenerator!=null && _envelopeGenerator.IsDirty) return true;
			return false;
		}

		protected override void SetAllChildClean()
		{
			base.SetAllChildClean();
			if (_modulator!=null) _modulator.CleanDirt();
			if (_envelopeGenerator!=null) _envelopeGenerator.CleanDirt();
		}
	}
}
