using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SolleTix.Engine;

namespace SolleTix.Engine
{
	/// <summary>
	/// Pulse Genrator Library, this library keeps a list of 
	/// 
	/// This object is protected from the change of items,
	/// to change the items in the library, use PatternLibrary
	/// to
	/// </summary>
	[Serializable]
	public class PulseGeneratorLibrary
		: NameBasedLibrary
	{
		#region Constructor
		/// <summary>
		/// Library stored named pulse generators
		/// </summary>
		public PulseGeneratorLibrary():base()
		{
			// The generated-name seed used by NextValidName.
			DefaultNameSeed= "New Pulse ";
		}

		/// <summary>
		/// Deserialize the library
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public PulseGeneratorLibrary(SerializationInfo info, StreamingContext context):base(info,context)
		{
			// This constructor does not run the default one, so the seed must be set here as well.
			DefaultNameSeed= "New Pulse ";
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Add a library element
		/// </summary>
		/// <param name="element"></param>
		public void Add(PulseGeneratorLibraryElement element)
		{
			base.Add(element);
		}

		/// <summary>
		/// Add a library element and assign a name
		/// </summary>
		public PulseGeneratorLibraryElement AddNewPulseGeneratorElement()
		{
			// NextValidName supplies the name; the overload below takes the caller's name as
			// given, so HasPulse can be used to check it first.
			string _name = NextValidName;
			PulseGeneratorLibraryElement _element= new PulseGeneratorLibraryElement(_name,new PulseGenerator());
			base.Add(_element);
			return _element;
		}

		/// <summary>
		/// Add a new default pulse generator with a name
		/// </summary>
		/// <param name="pulseName"></param>
		/// <returns></returns>
		public PulseGeneratorLibraryElement AddNewPulseGeneratorElement(string pulseName)
		{
			string _name = pulseName;
			PulseGeneratorLibraryElement _element= new PulseGeneratorLibraryElement(_name,new PulseGenerator());
			base.Add(_element);
			return _element;
		}

		/// <summary>
		/// Get the pulse generator at index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public new PulseGeneratorLibraryElement this[int index]
		{
			// The cast throws InvalidCastException if the list holds an element of another type.
			get { return (PulseGeneratorLibraryElement)base.List[index]; }
		}

		/// <summary>
		/// Get a pulse generator by name
		/// </summary>
		public PulseGeneratorLibraryElement this[string pulseGeneratorName]
		{
			get 
			{
				// The as cast yields null both for an unknown name and for an element of another
				// type; either case throws rather than returning null.
				PulseGeneratorLibraryElement _element= base[pulseGeneratorName] as PulseGeneratorLibraryElement;
				if (_element!=null) return _element;
				throw new Exceptions.InvalidParameterException(StringResource.GetNoPulseStr(pulseGeneratorName));
			}
		}

		/// <summary>
		/// Get a pulse generator by name
		/// </summary>
		/// <param name="pulseGeneratorName"></param>
		/// <returns></returns>
		public PulseGenerator GetPulseGenerator(string pulseGeneratorName)
		{
			// Returns the stored instance, not a copy, so changes to it alter the library entry.
			return this[pulseGeneratorName].RefPulseGenerator;
		}

		/// <summary>
		/// Remove a library item from the library
		/// </summary>
		/// <param name="element"></param>
		public void Remove(PulseGeneratorLibraryElement element)
		{
			base.Remove(element);
		}

		/// <summary>
		/// Determine if the named pulse is already in this library
		/// for checking duplication
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool HasPulse(string name)
		{
			return HasElement(name);
		}

		#endregion

		protected override string Version0ElementDeSerName
		{
			get { return "Pulse Generators";}
		}
	}

	/// <summary>
	/// A library element, which has name and a pulse generator instance
	/// </summary>
	[Serializable]
	public class PulseGeneratorLibraryElement
		: NameBasedLibraryElement,ISerializable
		,ISupportVerifySignal
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public PulseGeneratorLibraryElement():base()
		{
			// Gives a parameterless element a default generator so RefPulseGenerator is not null.
			Instance = new PulseGenerator();
		}

		/// <summary>
		/// Create with a pulse generator instance
		/// </summary>
		/// <param name="name"></param>
		/// <param name="pulseGenerator"></param>
		public PulseGeneratorLibraryElement(string name,PulseGenerator pulseGenerator):base(name,pulseGenerator)
		{
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public PulseGeneratorLibraryElement(SerializationInfo info, StreamingContext context)
		{
			// Keys must match those written in GetObjectData.
			base.Name=info.GetString("Name");
			base.Instance=info.GetValue("RefPulseGenerator",typeof(PulseGenerator));
		}

		/// <summary>
		/// Serialize
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name",base.Name);
			info.AddValue("RefPulseGenerator",Instance);
		}

		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// Get PulseGenerator object in this item
		/// </summary>
		public PulseGenerator RefPulseGenerator
		{
			get{return (PulseGenerator)base.Instance;}
		}

		#endregion

		#region Public Methods
		public void VerifySignal(VerifyResultCollection result, SignalProperties sigProp)
		{
			// An element already verified in this result collection is skipped, so a shared
			// element is reported once.
			if( result.IsObjectVerified(this) ) 
			{
				return;
			}
			
			VerifySignalPulseSize(result, sigProp);
			VerifySingalChirpRate(result, sigProp);
		}

		private void VerifySignalPulseSize(VerifyResultCollection result, SignalProperties sigProp)
		{
			// Sample count is width times sampling rate, truncated: 10 µs at 100 MHz gives 1000
			// samples, which must not exceed ArbMemSize_Max.
			int nPulseArbMemSize = (int)(this.RefPulseGenerator.EstFullWidth_Second * sigProp.SamplingRateHz);
			if( nPulseArbMemSize > HWLimit.ArbMemSize_Max)
			{
				result.Add( new VerifyResultItem_Pulse(this, this.Name, "Pulse size is larger than the max arb memory size") );
			}
		}

		private void VerifySingalChirpRate(VerifyResultCollection result, SignalProperties sigProp)
		{
			// Only FM chirp modulation is checked; no modulation or any other kind passes.
			IQModulator_FM_Chirp modulator = this.RefPulseGenerator.Modulation as IQModulator_FM_Chirp;
			if( modulator == null )
				return;
			
			// Any exception from computing or checking the rate is recorded with its message
			// instead of aborting verification.
			try
			{
				double dChirpRateHzPerSec = modulator.GetChirpRateHzPeruSec( this.RefPulseGenerator.ShapeGenerator.From100To100 );
				modulator.VerifyChirpRate( dChirpRateHzPerSec );
			}
			catch( Exception exp )
			{
				result.Add( new VerifyResultItem_Pulse(this, this.Name, exp.Message) );
			}

		}
		#endregion
	}
}
