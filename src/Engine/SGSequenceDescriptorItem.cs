/*
 * Holds one sequence entry: a Start and Length within the arb segment, a repeat count, and whether
 * it carries the signal start. It formats the entry as a SCPI list fragment.
 */
using System;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	/// <summary>
	/// This class stores one descriptor (start, length, nrepeat).
	/// </summary>
	internal class SGSequenceDescriptorItem
	{
		private long _start = 0;
		private long _length = 0;
		private int _nRepeat = 0;
		private bool _hasSignalStart = false;

        public SGSequenceDescriptorItem()
        {
        }

		public SGSequenceDescriptorItem(
			long start, long length, int nrepeat, bool hasSignalStart )
		{
			// Goes through the NRepeat setter, so an invalid repeat count is already rejected at
			// construction.
			Start = start;
			Length = length;
			NRepeat = nrepeat;
			_hasSignalStart = hasSignalStart;
		}

		public long Start
		{
			get{ return _start; }
			set{ _start = value; }
		}

		public long Length
		{
			get{ return _length; }
			set{ _length = value;}
		}

		public int NRepeat
		{
			get{ return _nRepeat; }
			set
			{
				SGMemoryUsageMonitor.VerifyNRepeat(value);
   				_nRepeat = value;
			}
		}

		public string ToSCPI()
		{
			return ToSCPI("M2M3M4");  // M1 is excluded.
		}

		/// <summary>
		/// Produces ",start,length,nrepeat,flag", for example ",0,400,2,M2M3M4", which is appended
		/// after the sequence header.
		/// </summary>
		public string ToSCPI(string MarkerFlag)
		{
			return String.Format(",{0},{1},{2},{3}", Start, Length, NRepeat, MarkerFlag);
		}

		public bool HasSignalStart
		{
			get{ return _hasSignalStart; }
		}
	}

}
