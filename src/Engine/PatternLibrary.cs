/*
 * Keeps named PatternGenerator objects, using the base library for lookup and naming, and ties
 * them to one PulseGeneratorLibrary from which pattern items take their pulses. Each new generator
 * is built with this library as its owner, added under its name, and detached again once it is
 * removed. Serialization stores the pulse library next to the base library's state.
 */
using System;

namespace SolleTix.Engine
{
	[Serializable]
	public class PatternLibrary : NameBasedLibrary
	{
		PulseGeneratorLibrary			_refPulseLibrary = null;

		#region public constructors/destructors

		public PatternLibrary()
		{
			DefaultNameSeed = "New Pattern ";
			// Without an argument the library creates its own empty pulse library, so
			// RefPulseLibrary is not null after this constructor.
			_refPulseLibrary = new PulseGeneratorLibrary();
		}

		public PatternLibrary(PulseGeneratorLibrary refPulseLib)
		{
			DefaultNameSeed = "New Pattern ";

			if(refPulseLib == null)
				throw new NullReferenceException("invalid pulse library reference");
			_refPulseLibrary = refPulseLib;
		}

		public PatternLibrary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			DefaultNameSeed = "New Pattern ";

			_refPulseLibrary = (PulseGeneratorLibrary)info.GetValue("Ref Pulse Library", typeof(PulseGeneratorLibrary));
		}

		#endregion
		#region ISerializable Member
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// The key matches the one read by the deserializing constructor; the base adds its own
			// entries afterwards.
			info.AddValue("Ref Pulse Library", _refPulseLibrary);
			base.GetObjectData (info, context);
		}
		#endregion

		#region Public Properties
		public PatternGenerator this[ string name] 
		{
			get 
			{
				return (PatternGenerator) GetElement (name);
			}
		}

		public PatternGenerator this[ int index] 
		{
			get 
			{
				return (PatternGenerator) GetElement (index);
			}
		}

		public PulseGeneratorLibrary RefPulseLibrary
		{
			get
			{
				return _refPulseLibrary;
			}
		}
		#endregion

		#region public methods

		public void		RemovePatternGenerator(PatternGenerator element)
		{
			Remove(element);
			// The generator is told it was detached only after it leaves the collection.
			element.DetachedFromPatternLibary();
		}

		public void		RemovePatternGenerator(string name)
		{
			PatternGenerator element = this[name];
			// An unknown name is ignored. The looked-up generator is kept so it can still be
			// detached after base.Remove.
			if(element==null) return;
			base.Remove(name);
			element.DetachedFromPatternLibary();
		}

		public PatternGenerator	NewPatternGenerator()
		{
			string name = this.NextValidName;
			// The generator receives this library in its constructor, then joins the collection
			// under the generated name.
			PatternGenerator patternGen = new PatternGenerator(name, this);
			this.Add(patternGen);
			return patternGen;
		}

		public PatternGenerator NewPatternGenerator(string name)
		{
			PatternGenerator patternGen = new PatternGenerator(name, this);
			this.Add(patternGen);
			return patternGen;
		}

		public bool HasPatternGenerator(string name)
		{
			return HasElement(name);
		}
		#endregion
		#region internal properties

		protected override string Version0ElementDeSerName
		{
			get
			{
				return "Pattern Generators";
			}
		}
		#endregion
	}
}
