/*
 * Holds the distinct building blocks of a sequence and hands out a block for each compression
 * unit. An earlier block is reused when its on-time data and prefix match. With the block, callers
 * get LeftOver0s: the unit's off-time beyond the block's minimum off-time.
 */
using System.Collections;

namespace SolleTix.Engine
{
	internal class SequenceBuildingBlockCollection : CollectionBase
	{
		public SequenceBuildingBlockCollection()
		{
		}

		public void Add(SequenceBuildingBlock block)
		{
			base.List.Add(block);
		}

		public void Remove(SequenceBuildingBlock block)
		{
			base.List.Remove(block);
		}

		public void Remove(int index)
		{
			base.List.RemoveAt(index);
		}

		public SequenceBuildingBlock this[int index]
		{
			get
			{
				return (SequenceBuildingBlock)base.List[index];
			}
		}

		public long NSamples
		{
			get
			{
				long totalSamples = 0;
				foreach(SequenceBuildingBlock block in base.List)
				{
					totalSamples += block.NSamples;
				}
				return totalSamples;
			}
		}

		/// <summary>
		/// Gets the maximum length of off-times in the collection
		/// </summary>
		public long MaxOffTime
		{
			get
			{
				// Zero for an empty collection.
				long maxOffTime = 0;
				foreach(SequenceBuildingBlock block in base.List)
				{
					if( block.OffTimePts > maxOffTime )
						maxOffTime = block.OffTimePts;
				}
				return maxOffTime;
			}
		}

		public SequenceBuildingBlock AddUnit( QualifiedCompressionUnit previousUnit, QualifiedCompressionUnit unit, out long LeftOver0s )
		{
			// The new block is built before the search, so its constructor's off-time shift
			// between previousUnit and unit happens even when an existing block is returned.
			SequenceBuildingBlock newBlock = new SequenceBuildingBlock( previousUnit, unit ); 
			foreach(SequenceBuildingBlock block in base.List)
			{
				if( unit.HaveSameOnTimeData(block.RefCompressionUnit) && 
					block.PreFixOfOnTime == newBlock.PreFixOfOnTime )
				{
					LeftOver0s = unit.OffTimePts - block.MinOffTimeWithMarker;
					return block;
				}
			}
			// No compatible blocks, Add a new block
			Add(newBlock);
			LeftOver0s = unit.OffTimePts - newBlock.MinOffTimeWithMarker;
			return newBlock;
		}

		public SequenceBuildingBlock AddFirstUnit( QualifiedCompressionUnit unit, out long LeftOver0s )
		{
			// Starts a fresh sequence: earlier blocks are discarded, and the first unit has no
			// predecessor to take off-time from.
			Clear();
			SequenceBuildingBlock newBlock = new SequenceBuildingBlock(null, unit);
			Add(newBlock);
			LeftOver0s = unit.OffTimePts - newBlock.MinOffTimeWithMarker;
			
			return newBlock;
		}
	}
}
