/*
 * Bundles a signal's properties, its sample data and its sequence descriptor. The size-only
 * constructor leaves the sample data unallocated, so Size reports the given size until WaveForm is
 * first read. That read creates an empty ArbData, and Size then reports its length.
 */
using System;
using SolleTix.Engine.Exceptions;
using System.IO;

namespace SolleTix.Engine
{
	internal class Signal
	{
		private SignalProperties _properties = null;
		private ArbData _waveform = null;

		private SGSequenceDescriptor _descriptor = null;
		private long _size = 0;

		internal Signal()
		{
			_properties = new SignalProperties();
			_waveform = new ArbData();
			_descriptor = new SGSequenceDescriptor();
		}

		internal Signal( long size, SGMemoryUsageMonitor memoryMonitor )
		{
			_properties = new SignalProperties();
			_descriptor = new SGSequenceDescriptor(memoryMonitor);
			_size = size;
		}

		public SignalProperties Properties
		{
			get{ return _properties; }
		}

		public ArbData WaveForm
		{
			get
			{
				if( _waveform == null )
					_waveform = new ArbData();
				return _waveform; 
			}
		}

		public long Size
		{
			get
			{ 
				if( _waveform == null ) return _size;
				return _waveform.Length; 
			}
		}

		public SGSequenceDescriptor Descriptor
		{
			get{ return _descriptor; }
		}

		public void ToFile(string FileName)
		{
			// Writes one tab-separated line per sample: real part, imaginary part, then
			// marker-byte bits 0 to 3 as M1 to M4 (0 or 1). WaveForm is read first so the field is
			// non-null in the loop. The writer is closed on both the normal and the failing path.
			StreamWriter writer = File.CreateText(FileName);
			try
			{
				long size = WaveForm.Length;
				for( long k=0; k < size; k++ )
				{
					double real		= _waveform[k].Real;
					double imag		= _waveform[k].Imaginary;
					byte marker		= _waveform.GetMarkerByte(k);
					int m1			= (marker & (1<<0))>0?1:0;
					int m2			= (marker & (1<<1))>0?1:0;
					int m3			= (marker & (1<<2))>0?1:0;
					int m4			= (marker & (1<<3))>0?1:0;
					writer.WriteLine( "{0}\t{1}\t{2}\t{3}\t{4}\t{5}", real, imag, 
						m1, m2, m3, m4 );
				}
				writer.Close();
			}
			catch (Exception e)
			{
				writer.Close();
				throw e;
			}
		}
	}
}
