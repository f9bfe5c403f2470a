// Stand-in for Agilent.SSPGU.Hardware.Segment of the maker's driver library, which can't be had:
// the abstract waveform segment that the engine's ArbData and PBSegment implement.
using System;
using Agilent.TMFramework;

namespace Agilent.SSPGU.Hardware
{
	/// <summary>
	/// A waveform segment: I/Q samples with a marker byte for each sample
	/// </summary>
	public abstract class Segment
	{
		private string _name;
		private int _option;

		protected Segment(string name, int option)
		{
			_name = name;
			_option = option;
		}

		/// <summary>
		/// The file name of the waveform on the instrument
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The option the waveform is made for
		/// </summary>
		public int Option
		{
			get { return _option; }
			set { _option = value; }
		}

		public abstract long Length { get; }

		public abstract Complex this[long index] { get; set; }

		/// <summary>
		/// Scale the samples so that the peak becomes scale
		/// </summary>
		public abstract void Scale(double scale);

		public abstract byte GetMarkerByte(long index);

		/// <summary>
		/// Set the marker byte of a sample; a segment that keeps no marker of its own can't
		/// </summary>
		public virtual void SetMarker(long index, byte marker, bool enable)
		{
			throw new NotSupportedException("This segment does not store markers");
		}

		/// <summary>
		/// Determine if the given marker bits are set at a sample
		/// </summary>
		public virtual bool GetMarker(long index, byte marker)
		{
			return (GetMarkerByte(index) & marker) != 0;
		}
	}
}
