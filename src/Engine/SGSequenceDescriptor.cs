/*
 * Keeps an ordered list of sequence entries for the arb sequencer and renders them as one SCPI
 * sequence command. Add folds a new entry into the previous one when both have the same Start and
 * Length, so consecutive identical segments become one entry with a summed NRepeat. The optional
 * memory monitor's SeqMem counts stored entries, not repeats. ToSCPI walks the entries in order
 * and picks each entry's marker flag from the signal's marker table.
 */
using System;
using System.Collections;
using System.Text;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	internal class SGSequenceDescriptor : CollectionBase
	{
		/// <summary>
		/// Optional. Add, InsertBefore and both Remove overloads update SeqMem only when it is set,
		/// and it can be attached after construction through MemoryMonitor.
		/// </summary>
		private SGMemoryUsageMonitor _memoryMonitor = null;

		public SGSequenceDescriptor()
		{
		}

		public SGSequenceDescriptor( SGMemoryUsageMonitor memoryMonitor )
		{
			_memoryMonitor = memoryMonitor;
		}

		public SGMemoryUsageMonitor MemoryMonitor
		{
			set{ _memoryMonitor = value; }
		}

		public void Add( SGSequenceDescriptorItem descriptorItem )
		{
			SGSequenceDescriptorItem lastItem = LastDescriptorItem;

			// check if the last descrptor has the same start and length so
			// that we can make a double loop
			if( lastItem == null )
			{
				base.List.Add(descriptorItem);
				if( _memoryMonitor != null ) 
					_memoryMonitor.SeqMem++;
			}
			else if( lastItem.Start != descriptorItem.Start ||
					 lastItem.Length != descriptorItem.Length ) // different, add the new descriptor
			{
				base.List.Add(descriptorItem);
				if( _memoryMonitor != null ) 
					_memoryMonitor.SeqMem++;
			}
			else // lastItem.Start == descriptorItem.Start && lastItem.Length == descriptorItem.Length
			{
				try
				{
					// The NRepeat setter verifies the sum before storing it. If the merged count
					// is rejected, the last entry keeps its old count and the new entry is
					// appended on its own.
					lastItem.NRepeat += descriptorItem.NRepeat;
				}
				catch( VerificationException )
				{
					base.List.Add(descriptorItem);
					if( _memoryMonitor != null ) 
						_memoryMonitor.SeqMem++;
				}
			}
		}

		public void Remove( SGSequenceDescriptorItem descriptorItem )
		{
			base.List.Remove(descriptorItem);
			if( _memoryMonitor != null ) 
				_memoryMonitor.SeqMem--;
		}

		public void Remove( int index )
		{
			base.List.RemoveAt(index);
			if( _memoryMonitor != null ) 
				_memoryMonitor.SeqMem--;
		}


		public SGSequenceDescriptorItem this[int index]
        {
			get
			{
				return (SGSequenceDescriptorItem)base.List[index];
			}
		}
 
		public string ToSCPI(string arbFileName, string seqFileName, SignalProperties.MarkerType[] MarkerTable )
        {
            // The header names the sequence file and the waveform file; each entry then appends
            // its own comma-separated fragment.
            string line = String.Format( ":rad:arb:seq:swav \"{0}\",\"{1}\"", seqFileName, arbFileName);
            StringBuilder returnString = new StringBuilder();
            returnString.Append(line);
            int nItems = Count;

			string allMarkerFlag = "M1M2M3M4";
			for( int k = 0; k < 4; k++ )
			{
				// Outputs configured as SignalStart are removed from the flag used by ordinary
				// entries. With the default table, where M1 is SignalStart, the flag becomes
				// M2M3M4.
				if( MarkerTable[k] == SignalProperties.MarkerType.SignalStart )
				{
					string itemMK = "M"+(k+1).ToString();
					allMarkerFlag = allMarkerFlag.Replace(itemMK, "");
				}
			}


			bool bSignalStartItemFound = false;
            for(int j=0; j<nItems; j++) 
            {
				SGSequenceDescriptorItem item = this[j];
				// Only the first entry with a signal start gets ALL. With NRepeat 3 and the
				// default table, the output is ",s,l,1,ALL" then ",s,l,2,M2M3M4". The count is put
				// back afterwards so the stored entry is left unchanged.
				if( !bSignalStartItemFound && item.HasSignalStart )
				{
					bSignalStartItemFound = true;
					if( item.NRepeat == 1 )
						returnString.Append( item.ToSCPI("ALL") );
					else
					{
						// Break up the segment into two descriptors, the first repeat runs with ALL marker enabled
						int nRepeat = item.NRepeat;

						item.NRepeat = 1;
						returnString.Append( item.ToSCPI("ALL") );

						item.NRepeat = nRepeat-1;
						returnString.Append( item.ToSCPI(allMarkerFlag) );
						item.NRepeat = nRepeat;
					}
				}
				else
					returnString.Append( this[j].ToSCPI(allMarkerFlag) );
            }
            return returnString.ToString();
        }

		public void InsertBefore( int index, SGSequenceDescriptorItem descriptorItem )
		{
			base.List.Insert(index, descriptorItem);
			if( _memoryMonitor != null ) 
				_memoryMonitor.SeqMem++;
		}

		private SGSequenceDescriptorItem LastDescriptorItem
		{
			get
			{
				if( Count == 0 ) return null;
				return this[Count-1];
			}
		}
	}
}
