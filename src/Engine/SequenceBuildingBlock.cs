/*
 * Describes one arb segment built from a compression unit: its on-time samples followed by
 * padding, sized so the segment meets the hardware minimum segment size and has an even sample
 * count. The constructor fixes all lengths once. NSamples gives the stored length, while RefLength
 * leaves out the variable tail so callers can match repeated segments. GetData later renders the
 * samples and, for segments with on-time, runs one marker routine per entry of the signal's marker
 * table.
 */
using System;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	/// <summary>
	/// SequenceBuildingBlock holds a reference to the CompressionUnit and MinOffTime
	/// one of the two weight MinOffTime and ZerosToAdd will be used
	/// </summary>
	internal class SequenceBuildingBlock
	{
		private QualifiedCompressionUnit _refCompressionUnit = null;
		private int _prefixBeforeOnTime = 0;
		private int _paddingAfterOnTime = 0;
		private int _paddingAfterOnTimeForMarker = 0;
		private int _minOfftimeWithOnTime = 0;

		private long _startAddress = 0;

		private bool _canBeSignalStart = false;

		public SequenceBuildingBlock(QualifiedCompressionUnit previousUnit, 
			QualifiedCompressionUnit unit)
		{
			// When a previous unit exists, off-time samples may be moved from its end into this
			// unit's preamble to cover the marker rise reach. The moved count is never kept as a
			// prefix, so _prefixBeforeOnTime is zero after construction on every path.
			if( previousUnit == null )
			{
				_prefixBeforeOnTime = 0;
			}
			else
			{
				// Supporing ALC hold by rearranging the off-time at front to saturate sample memory
				_prefixBeforeOnTime = (int)( - CompressionProperties.MarkerOutReach_Rise_EdgeOffset_Pts - unit.NPreamble );
				_prefixBeforeOnTime = Math.Max( 0, _prefixBeforeOnTime );
				if( _prefixBeforeOnTime > 0 )	// _prefixBeforeOnTime could become 0
				{
					// Both units are changed here, before any caller decides whether to reuse an
					// existing block.
					previousUnit.ReduceOffTime(_prefixBeforeOnTime);
					unit.InsertPreamble(_prefixBeforeOnTime);
					_prefixBeforeOnTime = 0;
				}
			}
			// Must be assigned before the parity check below, because NSamples reads the unit's
			// on-time length.
			_refCompressionUnit = unit;
			// Ramping/On-time
			if( unit.OnTimeSamples > 0 )
			{
				// Initialize _minOfftimeWithOnTime and _paddingAfterOnTimeForMarker
				_minOfftimeWithOnTime = Math.Max( CompressionProperties.NFir, CompressionProperties.MarkerOutReach_Fall_EdgeOffset_Pts );
				_paddingAfterOnTimeForMarker = CompressionProperties.MarkerOutReach_Fall_EdgeOffset_Pts;

				// Raises the minimum off-time so that on-time plus off-time reaches the minimum
				// segment size. Example with ArbSegmentSize_Min 200, NFir 32, fall reach 16 and 50
				// on-time samples: max(32,16)=32, but 200-50=150 is larger, so the minimum
				// off-time is 150 and the padding is 200+150=350.
				if( HWLimit.ArbSegmentSize_Min - unit.OnTimeSamples - _prefixBeforeOnTime > _minOfftimeWithOnTime )
				{
					_minOfftimeWithOnTime = (int)(HWLimit.ArbSegmentSize_Min - unit.OnTimeSamples - _prefixBeforeOnTime );
				}
				_paddingAfterOnTime = HWLimit.ArbSegmentSize_Min + _minOfftimeWithOnTime;
			}
			else // on-time==0 --> off-time, need to zero pad to fit minimum pulse width
			{
				// A pure off-time block gets a minimum off-time of one minimum segment and padding
				// of two.
				_prefixBeforeOnTime = 0;
				_minOfftimeWithOnTime = HWLimit.ArbSegmentSize_Min;
				_paddingAfterOnTime = HWLimit.ArbSegmentSize_Min + _minOfftimeWithOnTime;
				_paddingAfterOnTimeForMarker = 0;
			}

			// Adds one padding sample when the total is odd, so every block's NSamples is even. In
			// the example above, 50+350=400 needs none.
			if( NSamples % 2 != 0 )
				_paddingAfterOnTime ++;
		}

		/// <summary>
		/// The TOTAL length after on-time data.
		/// </summary>
		public int OffTimePts
		{
			get{ return _paddingAfterOnTime; }
		}

		public int MinOfftimeAfterOnTime
		{
			get{ return _minOfftimeWithOnTime; }
		}

		public QualifiedCompressionUnit RefCompressionUnit
		{
			get{ return _refCompressionUnit; }
		}

		// the *later part* is adjusted if the segment is longer than _minOfftimeWithOnTime
		public long NSamples
		{
			get
			{
				return _prefixBeforeOnTime + RefCompressionUnit.OnTimeSamples + _paddingAfterOnTime;
			}
		}

		// Ref length is used when compairing repetition of a segment. The length of postfix zeros are swung
		// and the total length of segment is swung, wich makes it diffcult to find the 'same' segment
		public long RefLength
		{
			get
			{
				// to match pulses that contains zeros or not as well as their lengths
				return _prefixBeforeOnTime + RefCompressionUnit.OnTimeSamples + _minOfftimeWithOnTime;
			}
		}

		public long NOnTimeSamples
		{
			get { return RefCompressionUnit.OnTimeSamples; }
		}

		public int PreFixOfOnTime
		{
			get{ return _prefixBeforeOnTime; }
		}

		public int PaddingOfOnTime
		{
			get{ return _paddingAfterOnTime; }
		}

		public int MinOffTimeWithMarker
		{
			get{ return _minOfftimeWithOnTime; }
		}

		public long StartAddress
		{
			get{ return _startAddress; }
			set{ _startAddress = value; }
		}


		/// <summary>
		/// Assembles the prefix, the on-time data and a tail up to NSamples into a fresh ArbData.
		/// Markers are placed on that local copy, so their offsets are relative to the block start,
		/// and the copy is then appended to data.
		/// </summary>
		public void GetData( SignalProperties sigProp, ArbData data )
		{
			ArbData preambleAndOnTimeData = new ArbData();
			preambleAndOnTimeData.Add( PreFixOfOnTime );
			preambleAndOnTimeData.Add( RefCompressionUnit.GetOnTimeData() );
			// this data includes fft filter tail of on-time data
			long postPostFix = NSamples - preambleAndOnTimeData.Length;

			if( postPostFix > 0 )
			{
				preambleAndOnTimeData.Add( postPostFix );
			}
            
			if( RefCompressionUnit.OnTimeSamples > 0 )
			{
				ArrangeMarkers( preambleAndOnTimeData, sigProp );
			}

			data.Add( preambleAndOnTimeData );
		}
		
		public bool HasSignalStartTrigger
		{
			get
			{
				if( NOnTimeSamples > 0 )
					return true;
				return false;
			}
		}

		/// <summary>
		/// Table entry k drives marker output k (0-based). None, or any other value, leaves that
		/// output untouched.
		/// </summary>
		private void ArrangeMarkers(ArbData data, SignalProperties sigProp )
		{
			for( int k = 0; k < 4; k++ )
			{
				ArrangeMarker(k, sigProp.MarkerTable[k], data);
			}
		}

		private void ArrangeMarker( int markerIndex, SignalProperties.MarkerType markerType, ArbData data )
		{
			switch(markerType)
			{
				case SignalProperties.MarkerType.Pulse:
					SetPulseStartMarker( markerIndex, data );
					break;
				case SignalProperties.MarkerType.PulseGate:
					SetPulseGateMarker( markerIndex, data );
					break;
				case SignalProperties.MarkerType.PulseGate_Internal:
					SetInternalPulseGateMarker( markerIndex, data );
					break;
				case SignalProperties.MarkerType.SignalStart:
					SetSignalStart( markerIndex, data );
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Marks each pulse start with a width capped by both the trigger width and the pulse's own
		/// on-time. A start before sample 0 is clipped and the width shortened by the overshoot:
		/// position 3 with offset -5 gives start 0 and a width reduced by 2. Pulses whose width
		/// falls to zero or below are skipped. Any failure is rethrown as UnexpectedException
		/// carrying only the message.
		/// </summary>
		private void SetPulseStartMarker( int markerIndex, ArbData data )
		{
			long[] pulsePositions	= _refCompressionUnit.PulsePositions;
			int[] pulseOnTimes		= _refCompressionUnit.OnTimeWidths;
			int  offset				= CompressionProperties.PulseStartOffset;

			try
			{
				for( int p = 0; p < pulsePositions.Length; p++ )
				{
					long pulseStartWidth = Math.Min( CompressionProperties.SignalStartTriggerWidth_Pts, pulseOnTimes[p] );
					long pulseStart		= pulsePositions[p] + offset;
					if( pulseStart < 0 ) 
					{
						long delta = -pulseStart;
						pulseStart = 0;
						pulseStartWidth -= delta;
					}
					if( pulseStartWidth <= 0 ) continue;

					data.SetMarker( markerIndex, pulseStart + PreFixOfOnTime, pulseStartWidth, true );
				}
			}
			catch( Exception e )
			{
				throw new SolleTix.Engine.Exceptions.UnexpectedException(e.Message);
			}
 		}

		/// <summary>
		/// Each gate starts at the rise offset from its pulse and spans the on-time widened by the
		/// fall offset minus the rise offset. It is clipped at sample 0 in the same way as the
		/// pulse-start marker.
		/// </summary>
		private void SetPulseGateMarker( int markerIndex, ArbData data )
		{
			long[] pulsePositions = _refCompressionUnit.PulsePositions;
			int[] pulseOnTimes	  = _refCompressionUnit.OnTimeWidths;
			int  offsetRising = CompressionProperties.PulseGate_Rise_EdgeOffset;
			int  offsetFalling= CompressionProperties.PulseGate_Fall_EdgeOffset;
			int  deltaWidth = -offsetRising + offsetFalling;

			try
			{
				for( int p = 0; p < pulsePositions.Length; p++ )
				{
					long pulseStart			= pulsePositions[p] + offsetRising;
					long pulseGateWidth		= pulseOnTimes[p] + deltaWidth;
					if( pulseGateWidth > 0 )
					{
						if( pulseStart < 0 )
						{
							long delta = -pulseStart;
							pulseStart = 0;
							pulseGateWidth -= delta;
						}
						if( pulseGateWidth > 0 )
						{
							data.SetMarker( markerIndex, pulseStart, pulseGateWidth, true );
						}
					}
				}
			}
			catch( Exception e )
			{
				throw new SolleTix.Engine.Exceptions.UnexpectedException(e.Message);
			}
		}

		/// <summary>
		/// Same gate computation as SetPulseGateMarker, using the internal gate edge offsets.
		/// </summary>
		private void SetInternalPulseGateMarker( int markerIndex, ArbData data )
		{
			long[] pulsePositions = _refCompressionUnit.PulsePositions;
			int[] pulseOnTimes	  = _refCompressionUnit.OnTimeWidths;
			int  offsetRising = CompressionProperties.InternalPulseGate_Rise_EdgeOffset;
			int  offsetFalling= CompressionProperties.InternalPulseGate_Fall_EdgeOffset;
			int  deltaWidth = -offsetRising + offsetFalling;

			try
			{
				for( int p = 0; p < pulsePositions.Length; p++ )
				{
					long pulseStart			= pulsePositions[p] + offsetRising;
					long pulseGateWidth		= pulseOnTimes[p] + deltaWidth;
					if( pulseGateWidth > 0 )
					{
						if( pulseStart < 0 )
						{
							long delta = -pulseStart;
							pulseStart = 0;
							pulseGateWidth -= delta;
						}
						if( pulseGateWidth > 0 )
						{
							data.SetMarker( markerIndex, pulseStart, pulseGateWidth, true );
						}
					}
				}
			}
			catch( Exception e )
			{
				throw new SolleTix.Engine.Exceptions.UnexpectedException(e.Message);
			}
		}

		/// <summary>
		/// Marks only the first pulse. The width is limited by the trigger width and by the data
		/// length minus the offset, then clipped at sample 0. Returns without marking when there
		/// are no pulses or the width ends up non-positive.
		/// </summary>
		private void SetSignalStart( int markerIndex, ArbData data )
		{
			int  offset = CompressionProperties.PulseStartOffset;

			long[] pulsePositions	= _refCompressionUnit.PulsePositions;
			if( pulsePositions.Length < 1 ) return;

			long firstPulseStart	= pulsePositions[0] + offset;
			long firstPulseStartWidth = Math.Min( data.Length - offset, CompressionProperties.SignalStartTriggerWidth_Pts );
			if( firstPulseStartWidth <= 0 ) return;

			if( firstPulseStart < 0 ) 
			{
				long delta = -firstPulseStart;
				firstPulseStart = 0;
				firstPulseStartWidth -= delta;
			}
			if( firstPulseStartWidth <= 0) return;

			data.SetMarker( markerIndex, firstPulseStart, firstPulseStartWidth, true );
			_canBeSignalStart = true;
		}
	}
}
