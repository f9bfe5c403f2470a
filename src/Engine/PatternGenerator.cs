/*
 * A PatternGenerator is a named library element that owns an ordered collection of
 * PatternItemGenerator entries, each referring to a pulse, another pattern or an off time,
 * together with signal properties and a parent PatternLibrary. Editing methods create, insert,
 * remove and move entries. ValidateItemRef uses ContainElement's depth-first search through
 * referenced patterns to refuse self or circular references. CreatePattern flattens nested
 * references, folds off times into the preceding pulse's PRI or into a leading preamble, and
 * builds one Pattern item per remaining entry, with the last one padded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;
using MireRia;

namespace SolleTix.Engine
{
	[Serializable]
	public class PatternGenerator : NameBasedLibraryElement, ISerializable, ISupportVerifySignal
	{
		PatternLibrary							_parent=null;

		////////////////////////////////////////////////////////////
		SignalProperties						_signalProperites=new SignalProperties();	

		//======================================================================
		#region constructor & serialization

		public PatternGenerator()
		{
			base.Instance = new PatternItemGeneratorCollection();
		}
	
		public PatternGenerator(PatternLibrary parent)
		{
			base.Instance=new PatternItemGeneratorCollection();
			_parent=parent;
		}
	
		public PatternGenerator(string name,PatternLibrary parent)
		{
			base.Instance=new PatternItemGeneratorCollection();
			Name=name;
			_parent=parent;
		}

		public PatternGenerator(SerializationInfo info, StreamingContext context)
		{
			try
			{
				Name=info.GetString("Name");
				_parent=(PatternLibrary)info.GetValue("Parent",typeof(PatternLibrary));
				base.Instance=(PatternItemGeneratorCollection)info.GetValue("Items",typeof(PatternItemGeneratorCollection));
				_signalProperites=(SignalProperties)info.GetValue("Signal Properties",typeof(SignalProperties));
			}
			catch
			{
			}
		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name",Name);
			info.AddValue("Parent",_parent);
			info.AddValue("Items",Items);
			info.AddValue("Signal Properties",_signalProperites);
		}
		#endregion

		public void Copy(PatternGenerator copy)
		{
			Items.Clear();
			Items.Copy(this,copy.Items);
		}

		public void DetachedFromPatternLibary()
		{
			_parent=null;
		}

		#region ISupportVerifySignal Members

		public void VerifySignal(VerifyResultCollection result, SignalProperties sigProp)
		{
			if (result.IsObjectVerified(this))
				return;
			foreach(PatternItemGenerator item in Items)
			{
				item.VerifySignal(result,sigProp);
			}
		}

		#endregion

		#region properties
		private PatternItemGeneratorCollection Items
		{
			get{return (PatternItemGeneratorCollection)Instance;}
		}
		public PatternItemGenerator this[int index]
		{
			get{return Items[index];}
		}
		public int IndexOf(PatternItemGenerator element)
		{
			return Items.IndexOf(element);
		}
		/// <summary>
		/// The parent can be assigned only once: setting the current value does nothing, and
		/// replacing a non-null parent throws.
		/// </summary>
		public PatternLibrary Parent
		{
			get{return _parent;}
			set
			{
				if (_parent==value)
					return;
				if (_parent!=null)
					throw new InvalidParameterException("Can not change the parent of the pattern generator");
				_parent=value;
			}
		}

		public SignalProperties SigProps
		{
			get{return _signalProperites;}
		}
		public int ItemCount
		{
			get{return Items.Count;}
		}
		#endregion

		//======================================================================
		#region Items managerment

		public PatternItemGenerator NewItem()
		{
			PatternItemGenerator newItem=new PatternItemGenerator(this);
			Items.Add(newItem);
			return newItem;
		}

		public PatternItemGenerator NewItem(MireRia.PatternItemReferenceType refType,string refName)
		{
			PatternItemGenerator newItem=new PatternItemGenerator(this);
			newItem.SetReference(refType,refName);
			Items.Add(newItem);
			return newItem;
		}

		public PatternItemGenerator NewItemAt(int index)
		{
			PatternItemGenerator newItem=new PatternItemGenerator(this);
			Items.Insert(index,newItem);
			return newItem;
		}

		public PatternItemGenerator NewItemAt(int index,MireRia.PatternItemReferenceType refType,string refName)
		{
			PatternItemGenerator newItem=new PatternItemGenerator(this);
			newItem.SetReference(refType,refName);
			Items.Insert(index,newItem);
			return newItem;
		}

		public PatternItemGenerator RemoveItemAt(int index)
		{
			int count=Items.Count;
			if (index<0 || index>=count)
				throw new Exceptions.IndexOutOfRangeException();
			PatternItemGenerator item=Items[index];
			Items.Remove(index);
			item.DetachedFromPatternGenerator();
			return item;
		}

		/// <summary>
		/// If an exception occurs, returns whatever array had been obtained so far; that array is
		/// empty if the collection's Remove itself throws.
		/// </summary>
		public PatternItemGenerator[] RemoveItem(MireRia.PatternItemReferenceType refType,string refName)
		{
			PatternItemGenerator[] items=new PatternItemGenerator[0];
			try
			{
				items=Items.Remove(refType,refName);
				for(int i=0;i<items.Length;i++)
					items[i].DetachedFromPatternGenerator();
				return items;
			}
			catch
			{
				return items;
			}
		}

		public void RemoveItem(PatternItemGenerator item)
		{
			Items.Remove(item);
		}

		public void MoveItem(int from,int to)
		{
			Items.Move(from,to);
		}

		public PatternItemGenerator[] FlatPatternItemGenerators()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			foreach(PatternItemGenerator item in Items)
			{
				list.AddRange(item.FlatPatternItemGenerators());
			}
			return (PatternItemGenerator[])list.ToArray(typeof(PatternItemGenerator));
		}

		/// <summary>
		/// Unlike FlatPatternItemGenerators, marks the first flattened entry of each top-level item
		/// with IsItemStart.
		/// </summary>
		public PatternItemGenerator[] FlatPatternItemGenerators_TopLevel()
		{
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			PatternItemGenerator[] items;
			foreach(PatternItemGenerator item in Items)
			{
				items = item.FlatPatternItemGenerators();
				if (items.Length>0)
				{
					items[0].IsItemStart=true;
				}
				list.AddRange(items);
			}
			return (PatternItemGenerator[])list.ToArray(typeof(PatternItemGenerator));
		}

		/// <summary>
		/// Replaces the entry at index with its expansion in place, advancing the insertion point
		/// after each insert so the expanded entries keep their order. Off entries are left as they
		/// are.
		/// </summary>
		public void ExpandItem(int index)
		{
			PatternItemGenerator item = Items[index];
			//Bypass if index is invalid
			if (item==null)
				return;
			//Bypass the expanding if the item is a "off" item
			if (item.RefType==PatternItemReferenceType.Off)
				return;

			PatternItemGenerator[] news=ExpandItem(this,item);
			RemoveItemAt(index);

			for(int i=0;i<news.Length;i++)
			{
				Items.Insert(index,news[i]);
				index++;
			}
		}

		#endregion

		public PulseGeneratorLibrary RefPulseLibrary
		{
			get{return _parent.RefPulseLibrary;}
		}

		public PatternLibrary PatternLibrary
		{
			get{return _parent;}
		}

		/// <summary>
		/// The setter always throws, so the constructors assign the collection through
		/// base.Instance directly.
		/// </summary>
		public override object Instance
		{
			get{return base.Instance;}
			set{throw new Exception("PatternGenerator's Instance can not be set");}
		}

		/// <summary>
		/// Matches reference names without regard to case and descends into every existing pattern
		/// reference.
		/// </summary>
		public bool ContainElement(MireRia.PatternItemReferenceType refType ,string refName)
		{
			ArrayList noList=new ArrayList();
			ArrayList path=new ArrayList();
			path.Add(this);
			foreach(PatternItemGenerator item in Items)
			{
				if ((item.RefType==refType)&&(string.Compare(item.RefName,refName,true)==0))
					return true;
				if ((item.RefType==PatternItemReferenceType.Pattern)&&(item.RefNameExist))
				{
					PatternGenerator m=this.PatternLibrary[item.RefName];
					if (m.ContainElement(noList,path,refType,refName))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// path holds the chain of patterns being searched right now, so meeting one of them again
		/// means a cycle and that branch stops. nolist records patterns already searched without a
		/// hit, so a pattern reached by several routes is scanned only once. Example: with A→B→A,
		/// the second visit to A returns false instead of recursing forever.
		/// </summary>
		private bool ContainElement(ArrayList nolist, ArrayList path, PatternItemReferenceType refType ,string refName)
		{
			if (nolist.Contains(this))
				return false;

			if (path.Contains(this))
				return false; //on loop found

			path.Add(this);
			foreach(PatternItemGenerator item in Items)
			{
				if ((item.RefType==refType)&&(string.Compare(item.RefName,refName,true)==0))
					return true;
				if ((item.RefType==PatternItemReferenceType.Pattern)&&(item.RefNameExist))
				{
					PatternGenerator m=this.PatternLibrary[item.RefName];
					if (m.ContainElement(nolist,path,refType,refName))
						return true;
				}
			}
			path.Remove(this);
			nolist.Add(this);
			return false;
		}
		/// <summary>
		/// Example: adding to P a reference to Q, where Q refers to R and R refers to P, is refused
		/// because Q contains P through R.
		/// </summary>
		public bool ValidateItemRef(PatternItemReferenceType refType,string refName)
		{
			if (refType==PatternItemReferenceType.Pulse)
				return true;    //Pulse reference is always allowed.
			if (string.Compare(refName,Name,true)==0)
				return false;      //a pattern can not refer to itself
			if (this.PatternLibrary.HasPatternGenerator(refName)&&this.PatternLibrary[refName].ContainElement(PatternItemReferenceType.Pattern,Name))
				return false;      //Element is not allowed if a recursive referncing results
			return true;

		}

		/// <summary>
		/// Sum of the items' EstWidth values; ExpandPattrnItem subtracts it from a referring item's
		/// PRI.
		/// </summary>
		public double EstWidth_Second
		{
			get
			{
				double width=0;
				foreach (PatternItemGenerator item in Items)
				{
					width+=item.EstWidth;
				}
				return width;
			}
		}

		public int[] IndexOf(PatternItemReferenceType refType,string refName)
		{
			ArrayList list = new ArrayList();
			int index=0;
			foreach(PatternItemGenerator item in Items)
			{
				if ((item.RefType==refType)&&(string.Compare(item.RefName,refName,true)==0))
				{
					list.Add(index);
				}
				index++;
			}
			return (int[])list.ToArray(typeof(int));
		}

		/// <summary>
		/// Preceding durations add up, but a position-locked item restarts the total at its nominal
		/// position plus its duration. Example: durations 1, 2, 3 with the second item locked at 5
		/// give a start of 7 for the third item and 10 for a fourth. Returns 0 for an item not in
		/// this generator.
		/// </summary>
		public double GetPosition_Sec(PatternItemGenerator patternItemGenerator)
		{
			int index=IndexOf(patternItemGenerator);
			if (index<0)
			{
				return 0;
			}
			double position=0;
			for(int i=0;i<index;i++)
			{
				PatternItemGenerator current=Items[i];
				if (current.LockPosition)
				{
					position=current.NorminalPosition_Sec+current.DurationSec;
				}
				else
				{
					position+=current.DurationSec;
				}
			}
			return position;
		}

		/// <summary>
		/// Only locked items are checked, and the first item, or one not found, always passes.
		/// Otherwise the position must not fall before the previous item's start plus its estimated
		/// width.
		/// </summary>
		public bool VerifyPosition(PatternItemGenerator patternItemGenerator, double position)
		{
			if (! patternItemGenerator.LockPosition)
			{
				return true;
			}
			int index=IndexOf(patternItemGenerator);

			if (index<=0)
			{
				return true;
			}
			double theStart=GetPosition_Sec(Items[index-1])+Items[index-1].EstWidth;

			if (position<theStart)
				return false;
			return true;
		}

		internal Pattern CreatePattern()
		{
			// Resets the noise source with the pattern's seed before any item is built, so every
			// build starts its random values from the same seed.
			NoiseSource.Reset(SigProps.RandomSeed);
			Pattern patt=new Pattern();
			
			patt.SigProperties.Copy(SigProps);

			PatternItemGenerator[] items=FlatPatternItemGenerators_TopLevel();
			if (items.Length<=0)
			{
				throw new PulseBuildingException(StringResource.EmptyPattern);
			}
			double preambleDuration;
			// Off entries are dropped here; their time is now carried in the pulses' PRI or in
			// PreambleOfftimeSec.
			PatternItemGenerator[] editedItems=MergeOfftimeToPRI(items, out preambleDuration);
			patt.PreambleOfftimeSec=preambleDuration;
			int index=0;
			int count=editedItems.Length;
			// t0 is the rise-edge marker offset if negative, else 0, and t1 is the fall-edge
			// offset if positive, else 0. Their span minus the preamble, floored at 0, pads the
			// last item. Example: offsets -2 µs and 3 µs span 5 µs; a 1 µs preamble leaves 4 µs,
			// and a preamble of 5 µs or more leaves 0.
			double t0=System.Math.Min(CompressionProperties.MarkerOutReach_Rise_EdgeOffset_Sec,0);
			double t1=System.Math.Max(CompressionProperties.MarkerOutReach_Fall_EdgeOffset_Sec,0);
			double endOffset=System.Math.Max(t1-t0-preambleDuration,0);
			foreach(PatternItemGenerator item in editedItems)
			{
				index++;
				if (index==count)
				{
					patt.Add(item.CreateLastItem(endOffset));
				}
				else
				{
					patt.Add(item.CreatePatternItem());
				}
			}
			return patt;
		}

		//======================================================================
		private PatternItemGenerator[] ExpandItem(PatternGenerator parent, PatternItemGenerator item)
		{
			if (item.RefType==MireRia.PatternItemReferenceType.Pattern)
			{
				return ExpandPattrnItem(parent,item);
			}
			else if (item.RefType==MireRia.PatternItemReferenceType.Pulse)
			{
				return ExpandPulseItem(parent,item);
			}
			else
			{
				return ExpandOfftimeItem(parent,item);
			}
		}

		/// <summary>
		/// Each referenced entry is copied into this generator. Copies that are not off times get
		/// the outer item's frequency and phase offsets added and its linear scale multiplied in.
		/// Copies are expanded recursively, so nested patterns flatten completely.
		/// </summary>
		private PatternItemGenerator[] ExpandPattrnItem(PatternGenerator parent, PatternItemGenerator patternItem)
		{
			ArrayList list = new ArrayList();
			PatternGenerator pattern = patternItem.RefPatternLib[patternItem.RefName];
			if (pattern == null)
				throw new VerificationException(StringResource.InvalidPatternItem);

			int i;
			for (i=0;i<pattern.ItemCount;i++)
			{
				//get a new copy of the item from the refering pattern
				PatternItemGenerator newPatternItem = new PatternItemGenerator(parent,pattern[i]);

				//apply modulations from the pattern item, which an off time does not take
				if (newPatternItem.RefType!=PatternItemReferenceType.Off)
				{
					newPatternItem.FrequencyOffsetHz+=patternItem.FrequencyOffsetHz;
					newPatternItem.LinearScale*=patternItem.LinearScale;
					newPatternItem.PhaseOffsetRad+=patternItem.PhaseOffsetRad;
				}

				//assign the reference patterns' priod to the last pattern item
				if (i==pattern.ItemCount-1)
				{
					// The outer jitter goes onto the last entry: it is copied if that entry had
					// none, otherwise the two deviations are combined as a root sum of squares,
					// e.g. 3 and 4 give 5.
					if (patternItem.JitterType != JitterType.None)
					{
						if (newPatternItem.JitterType == JitterType.None)
						{
							newPatternItem.JitterDevSecond=patternItem.JitterDevSecond;
							newPatternItem.JitterType=patternItem.JitterType;
						}
						else
						{
							newPatternItem.JitterDevSecond=
								Math.Sqrt(newPatternItem.JitterDevSecond*newPatternItem.JitterDevSecond
								+patternItem.JitterDevSecond*patternItem.JitterDevSecond);
							newPatternItem.JitterType = patternItem.JitterType;
						}
					}
				}
				list.AddRange(ExpandItem(parent,newPatternItem));
			}
			//the time the pattern item's PRI leaves beyond the referring pattern goes after its last item
			if (list.Count>0)
				((PatternItemGenerator)list[list.Count-1]).AddTimeAfter(patternItem.PRISecond-pattern.EstWidth_Second);

			//repeat items
			PatternItemGenerator[] newItems = new PatternItemGenerator[list.Count*patternItem.NRepeat];
			// Builds NRepeat passes over the expanded list by index modulo its length: three
			// entries a, b, c with NRepeat 2 give a b c a b c, each a fresh copy. An empty list
			// gives an empty array.
			for(int j=0;j<newItems.Length;j++)
				newItems[j]=new PatternItemGenerator(parent,(PatternItemGenerator)list[j%list.Count]);

			return newItems;
		}

		private PatternItemGenerator[] ExpandPulseItem(PatternGenerator parent, PatternItemGenerator pulseItem)
		{
			// Each repetition becomes its own single-shot entry, so NRepeat 3 yields three copies
			// with NRepeat 1.
			PatternItemGenerator[] newItems=new PatternItemGenerator[pulseItem.NRepeat];
			for(int i=0;i<pulseItem.NRepeat;i++)
			{
				newItems[i]=new PatternItemGenerator(parent,pulseItem);
				newItems[i].NRepeat=1;
			}
			return newItems;
		}

		private PatternItemGenerator[] ExpandOfftimeItem(PatternGenerator parent, PatternItemGenerator offtimeItem)
		{
			PatternItemGenerator[] newItems=new PatternItemGenerator[1];
			newItems[0]=new PatternItemGenerator(parent,offtimeItem);
			//This function just assignes a new instance of the item to the returned array
			//Actually it does nothing here.
			return newItems;
		}

		/// <summary>
		/// Example: Off 1, P1 with PRI 2, Off 3, P2 with PRI 4 gives Preamble 1, then P1 with PRI 5
		/// and P2 with PRI 4. The PRI is changed on the passed array's own entries.
		/// </summary>
		private PatternItemGenerator[] MergeOfftimeToPRI(PatternItemGenerator[] items, out double Preamble)
		{
			ArrayList list=new ArrayList();
			int nextPulseIndex;
			int lastPulseIndex=0;
			//Grab the Preamble
			Preamble=SkipPreamble(items,out nextPulseIndex);


			for(int i=nextPulseIndex;i<items.Length;i++)
			{
				if (items[i].RefType!=PatternItemReferenceType.Off)
				{
					list.Add(items[i]);
					lastPulseIndex=i;
				}
				else
				{
					items[lastPulseIndex].PRISecond+=items[i].PRISecond;
				}
			}
			return (PatternItemGenerator[])(list.ToArray(typeof(PatternItemGenerator)));
		}

		/// <summary>
		/// Sums the PRI of the leading off entries and returns the index of the first non-off
		/// entry, or the array length if every entry is an off time.
		/// </summary>
		private double SkipPreamble(PatternItemGenerator[] items,out int nextPulseIndex)
		{
			int count=items.Length;
			bool stopped=false;
			nextPulseIndex=0;
			double preamble=0;

			while ((nextPulseIndex<count) && ! stopped)
			{
				if (items[nextPulseIndex].RefType==PatternItemReferenceType.Off)
				{
					preamble+=items[nextPulseIndex].PRISecond;
					nextPulseIndex++;
				}
				else
				{
					stopped=true;
				}
			}
			return preamble;
		}
		//======================================================================

		protected override bool IsAnyChildDirty()
		{
			// The referenced pulse library's state counts as this generator's own; it is reached
			// through the parent.
			if (base.IsAnyChildDirty()) return true;
			if (_signalProperites.IsDirty) return true;
			if (Items.IsDirty) return true;
			if (RefPulseLibrary.IsDirty)	return true;
			return false;
		}

		protected override void SetAllChildClean()
		{
			base.SetAllChildClean ();
			RefPulseLibrary.CleanDirt();
			_signalProperites.CleanDirt();
			Items.CleanDirt();
		}
	}
}
