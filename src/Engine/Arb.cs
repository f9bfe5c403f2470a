using System;
using System.Collections;
using Agilent.SSPGU.Hardware;
using Agilent.TMFramework;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	internal class ArbData : Agilent.SSPGU.Hardware.Segment
	{
		PBSegmentList   _list=new PBSegmentList();

		public ArbData()
			:base("",0)
		{
		}
		public ArbData(string name)
			: base(name,0)
		{
		}

		public void Add(PBSegment segment)
		{
			_list.Add(segment);
		}

		public void Add(ref double[] I,ref double[] Q, ref byte[] Marker)
		{
			_list.Add(new PBSegment(ref I,ref Q,ref Marker));
		}

		public void Add(long size)
		{
			_list.Add(size);
		}

		/// <summary>
		/// Appends the other object's PBSegment instances themselves, not copies, so later writes
		/// through either ArbData change the same samples.
		/// </summary>
		public void Add(ArbData data)
		{
			foreach(PBSegment segment in data._list)
			{
				_list.Add(segment);
			}
		}

		#region implimentation of Agilent.SSPGU.Hardware.Segment

		public override long Length
		{
			get{return _list.Length;}
		}

		public override Complex this[long i]
		{
			get{return _list[i];}
			set{_list[i]=value;}
		}

		public override void Scale(double scale)
		{
			_list.Scale(scale);
		}

		/// <summary>
		/// markerIndex selects a bit of each sample's marker byte; start and length are global
		/// sample positions and may span block boundaries.
		/// </summary>
		public void SetMarker(long markerIndex,long start, long length, bool enable)
		{
			_list.SetMarker(markerIndex,start,length,enable);
		}

        public override byte GetMarkerByte(long index)
        {
            return _list.GetMarkerByte(index);
        }

		#endregion
	}

	/// <summary>
	/// _length must equal the sum of the block lengths, which holds because blocks enter only
	/// through the Add overloads, and those drop empty blocks.
	/// </summary>
	internal class PBSegmentList : CollectionBase
	{
		long      _length=0;              //total length of the list
		int       _currentSegmentIndex=0; //list index for the current pulse segment
		/// <summary>
		/// -2 marks the cache as empty. The next-index path fires when a request is one past this
		/// value and the repeat path when it is equal, so no index of 0 or more can match either
		/// before the first full scan fills the cache; -1 would send index 0 into GetNextIndex.
		/// </summary>
		long      _currentTotalIndex=-2;  
		long      _currentLocalIndex=0;   //index global index in coresponding pulse

		public PBSegmentList()
		{
		}

		public void Add(PBSegment segment)
		{
			if (segment.Length<=0)
				return;
			this.List.Add(segment);
			_length+=segment.Length;
		}

		public void Add(ref double[] I, ref double[] Q, ref byte[] Marker)
		{
			if (I.Length<=0)
				return;
			PBSegment segment = new PBSegment(ref I,ref Q,ref Marker);
			Add(segment);
		}

		public void Add(long size)
		{
			if (size<=0)
				return;
			double[] i=new double[size];
			double[] q=new double[size];
			byte[] marker=new byte[size];
			this.List.Add(new PBSegment(ref i,ref q,ref marker));
			_length+=size;
		}
		public long Length
		{
			get{return _length;}
		}

		public Complex this[long i]
		{
			get
			{
				if (i>=Length)
					throw new Exceptions.IndexOutOfRangeException();
				int listIndex;
				long localIndex;
				GetIndex(i,out listIndex,out localIndex);
				return ((PBSegment)List[listIndex])[localIndex];
			}
			set    
			{
				if (i>Length)
					throw new Exceptions.IndexOutOfRangeException();
				int listIndex;
				long localIndex;
				GetIndex(i,out listIndex,out localIndex);
				((PBSegment)List[listIndex])[localIndex]=value;
			}
		}

		public void Scale(double scale)
		{
			//Find peak
			double[] peaks=new double[List.Count];
			int i=0;
			double peak=0;
			foreach(PBSegment segment in List)
			{
				peaks[i]=segment.GetPeak();
				if (peaks[i]>peak)
					peak=peaks[i];
				i++;
			}
			i=0;
			foreach(PBSegment segment in List)
			{
				if (peaks[i]==0)
				{
					i++;
					continue;
				}
				segment.Factoring(scale/peak);
				i++;
			}
		}

		/// <summary>
		/// Example: markerIndex 2 gives markerByte 4 and mask 251, so enabling sets bit 2 and
		/// disabling clears only that bit, keeping the sample's other marker bits as read. Samples
		/// are visited in ascending order, so after the first lookup GetIndex takes its cached
		/// next-index path.
		/// </summary>
		public void SetMarker(long markerIndex,long start, long length, bool enable)
		{
			long end=start+length;
			if (start>Length || end>Length)
				throw new Exceptions.IndexOutOfRangeException();

			byte markerByte=(byte)Math.Pow(2,markerIndex);
			byte maskByte=(byte)(255-markerByte);
			int listIndex;
			long localIndex;
			for(long globalIndex=start; globalIndex<end; globalIndex++)
			{
				GetIndex(globalIndex,out listIndex, out localIndex);
				byte marker=((PBSegment)List[listIndex]).GetMarkerByte(localIndex);
				if (enable)
					marker |= markerByte;
				else
					marker &= maskByte;
				((PBSegment)List[listIndex]).SetMarker(localIndex,marker,true);
			}
		}

        public byte GetMarkerByte(long index)
        {
            int listIndex;
            long localIndex;
            GetIndex(index, out listIndex, out localIndex);
            return ((PBSegment)List[listIndex]).GetMarkerByte(localIndex);
        }

		/// <summary>
		/// Example with blocks of lengths 3 and 5 and index 4: after the first block p is 3, not
		/// above 4, so listIndex becomes 1 and the offset 4-3=1. After the second block p is 8, so
		/// the result is (1,1), and it is stored as the new cached position.
		/// </summary>
		private void GetIndex(long totalIndex,out int listIndex, out long elementIndex)
		{
			listIndex=0;
			elementIndex=0;
			////////////////////////////////////
			// if the current index is the next
			//index of the last one
			if ((totalIndex-_currentTotalIndex)==1)
			{
				GetNextIndex(out listIndex, out elementIndex);
				return;
			}

			////////////////////////////////////
			//If current index is asking the same index
			if (totalIndex==_currentTotalIndex)
			{
				elementIndex = _currentLocalIndex;
				listIndex = _currentSegmentIndex;
				return;
			}

			/////////////////////////////////////
			//otherwise the search start from begining
			long p=0;
			listIndex=0;
			elementIndex=totalIndex;
			foreach(PBSegment segment in List)
			{
				p+=segment.Length;
				if (p>totalIndex)
				{
					_currentTotalIndex=totalIndex;
					_currentLocalIndex=elementIndex;
					_currentSegmentIndex=listIndex;
					return;
				}
				listIndex++;
				elementIndex-=segment.Length;
			}
		}

		/// <summary>
		/// Moves the cached position on by one sample, rolling over to offset 0 of the next block
		/// at a block end: with blocks of lengths 3 and 5, cached (0,2) becomes (1,0).
		/// </summary>
		private void GetNextIndex(out int listIndex, out long elementIndex)
		{
			long _nextLocalIndex=_currentLocalIndex+1;
			if (_nextLocalIndex<((PBSegment)List[_currentSegmentIndex]).Length)
				_currentLocalIndex=_nextLocalIndex;
			else
			{
				_currentSegmentIndex++;
				_currentLocalIndex=0;
			}
			_currentTotalIndex++;
			listIndex=_currentSegmentIndex;
			elementIndex=_currentLocalIndex;
		}
	}

	internal partial class PBSegment : Agilent.SSPGU.Hardware.Segment
	{
		double[]          _i=null;
		double[]          _q=null;
		byte[]            _marker =null;

		/// <summary>
		/// The arrays are stored as given, not copied, so the caller and the segment share them;
		/// all three must have the same length.
		/// </summary>
		public PBSegment(ref double[] I,ref double[]Q, ref byte[] Marker)
			: base ("",0)
		{
			int iLen=I.Length;
			int qLen=Q.Length;
			int markLen=Marker.Length;
			
			if ((iLen!=qLen) || (qLen!=markLen))
				throw new ArraySizeMismatchException();
			_i=I;
			_q=Q;
			_marker=Marker;
		}

		public PBSegment(IQData data)
			:base ("",0)
		{
			data.GetDataRef(out _i,out _q);
			_marker=new byte[this.Length];			
		}

		public PBSegment(long size)
			:base ("",0)
		{
			_i=new double[size];
			_q=new double[size];
			_marker=new byte[size];
		}
		
		#region implimentation of Agilent.SSPGU.Hardware.Segment

		public override Complex this[long i]
		{
			get{return new Complex(_i[i],_q[i]);}
			set
			{
				_i[i]=value.Real;
				_q[i]=value.Imaginary;
			}
		}

		/// <summary>
		/// Overwrites the whole marker byte at index; PBSegmentList.SetMarker works out the full
		/// byte before calling this.
		/// </summary>
		public override void SetMarker(long index, byte marker, bool enable)
		{
			_marker[index]=marker;
		}
		
		public void SetMarker(long markerIndex,long start, long length, bool enable)
		{
			long end=start+length;
			byte markerByte=(byte)Math.Pow(2,markerIndex);
			byte maskByte=(byte)(255-markerByte);
			if (enable)
			{
				for(long i=start;i<end;i++)
				{
					_marker[i] |= markerByte;
				}
			}
			else
			{
				for(long i=start;i<end;i++)
				{
					_marker[i] &=maskByte;
				}
			}
		}

		public override bool GetMarker(long index, byte marker)
		{
			return false;
		}

		public override byte GetMarkerByte(long index)
		{
			return _marker[index];
		}

		public override long Length
		{
			get
			{
				if (_i==null)
					return 0;
				return _i.Length;
			}
		}

		public override void Scale(double scale)
		{
			double peak=GetPeak();
			if (peak==0)
				return;
			Factoring(scale/peak);
		}
		#endregion

		//======================================================================
		public void GetIQAt(long index, out double I, out double Q)
		{
			I=_i[index];
			Q=_q[index];
		}
		
		public void SetIQAt(long index, double I, double Q)
		{
			_i[index]=I;
			_q[index]=Q;
		}

		public double GetPeak()
		{
			if (_i==null)
				return 0;
			if (Length==0)
				return 0;
			double peak=Math.Abs(_i[0]);
			for(long i=0;i<Length;i++)
			{
				double c1=_i[i];
				double c2=_q[i];
				if (peak<Math.Abs(c1))
					peak=Math.Abs(c1);
				if (peak<Math.Abs(c2))
					peak=Math.Abs(c2);
			}
			return peak;
		}

		public void Factoring(double factor)
		{
			for(long i=0;i<Length;i++)
			{
				_i[i]*=factor;
				_q[i]*=factor;
			}
		}

		public PBSegment Clone()
		{
			double[] i=(double[])_i.Clone();
			double[] q=(double[])_q.Clone();
			byte[] marker=(byte[])_marker.Clone();
			return new PBSegment(ref i,ref q,ref marker);
		}
		
		/// <summary>
		/// Writes one tab-separated line per sample: I, Q, then bits 0 to 3 of the marker byte as
		/// 0/1 flags. The writer is closed on success, and on failure it is closed before the
		/// exception is rethrown.
		/// </summary>
		public void ToFile(string FileName)
		{
			System.IO.StreamWriter file=System.IO.File.CreateText(FileName);
			try
			{
				long len=Length;
				for(long i=0;i<len;i++)
				{					
					double real=_i[i];
					double img=_q[i];
					byte marker=_marker[i];
					int refpulse=((marker&0x1)>0)?1:0;
					int framesync=((marker&0x2)>0)?1:0;
					int hop=((marker&0x4)>0)?1:0;
					int hopsync=((marker&0x8)>0)?1:0;
					file.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", real, img, refpulse, framesync, hop, hopsync);
				}
				file.Close();
			}
			catch(Exception ex)
			{
				file.Close();
				throw ex;
			}
		}
	}
}
