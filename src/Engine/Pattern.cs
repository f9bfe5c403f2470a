/*
 * Holds an ordered list of PatternItem entries, plus the signal properties and a preamble off time
 * for the whole sequence. Copy clones each source item into a new PatternItem. OfftimeSec reads
 * the sequence's trailing off time from the last item and writes it back through that item's PRI.
 */
using System;
using System.Collections;

namespace SolleTix.Engine
{
	internal class Pattern : CollectionBase
	{
		double			_preamble;			
		SignalProperties _properties			= new SignalProperties();

		public Pattern() : base()
		{
		}

		public Pattern(Pattern copy) : base()
		{
			Copy(copy);
		}

		public double PreambleOfftimeSec
		{
			get
			{
				return _preamble;
			}
			set
			{
				_preamble = value;
			}
		}

		public void Copy(Pattern copy)
		{
			this.SigProperties.Copy(copy.SigProperties);
			this._preamble = copy.PreambleOfftimeSec;

			// Cloned items are appended after any items already present. When called from the copy
			// constructor, the list starts empty.
			for(int i=0; i<copy.Count; i++)
			{
				PatternItem n = new PatternItem(copy[i]);
				this.List.Add(n);
			}
		}

		public void	Add(PatternItem patternItem)
		{
			if (patternItem == null) 
			{
				throw new System.NullReferenceException("Invalid Pattern Item");
			}
			this.List.Add(patternItem);
		}

		public void Insert(int index, PatternItem patternItem)
		{
			// Only occupied positions are accepted, so an index equal to Count throws; appending
			// goes through Add.
			if( index <0 || index >= this.List.Count)
			{
				throw new SolleTix.Engine.Exceptions.IndexOutOfRangeException();
			}
			this.List.Insert(index, patternItem);
		}

		public void Remove(PatternItem patternItem)
		{
			this.List.Remove(patternItem);
		}

		public void Remove(int index)
		{
            // Out-of-range indexes are ignored instead of throwing, and the indexer below returns
            // null for them.
            if (index < 0 || index >= this.List.Count)
            {
                return;
            }
			this.List.RemoveAt(index);
		}

		public PatternItem this[ int index ] 
		{
			get 
			{
                if (index < 0 || index >= this.List.Count)
                {
                    return null;
                }
				return (PatternItem)(this.List[index]);
			}
		}

		public SignalProperties SigProperties
		{
			get
			{
				return _properties;
			}
		}

		public double OfftimeSec
		{
			get
			{
				int count = this.Count;
				if(count <= 0) return 0.0;
				return this[count-1].OffTimeSecond;
			}
			set
			{
				int count = this.Count;
				if(count <= 0) return;
				if(value < -1E-12)
				{
					throw new SolleTix.Engine.Exceptions.UnexpectedException("Invalid Pattern off time setting");
				}
				// The off time is PRI minus the pulse width, so the PRI is rebuilt from the width:
				// a 2 µs pulse with value 8 µs gives a PRI of 10 µs. Values down to -1E-12 pass,
				// which absorbs rounding.
				this[count-1].PRISecond = this[count-1].OnTimePulse.FullWidthSecond + value;
			}
		}
	}
}
