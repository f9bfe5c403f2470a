/*
 * Pairs a building block with a count of off-time zeros, forming one step of a sequence
 * description.
 */
namespace SolleTix.Engine
{
	internal class SequenceDescriptionItem
	{
		private SequenceBuildingBlock _refBlock;
		private long _nZeros;

		public SequenceDescriptionItem(SequenceBuildingBlock block, long nZeros)
		{
			_refBlock = block;
			_nZeros = nZeros;
		}

		public SequenceBuildingBlock RefBlock
		{
			get { return _refBlock; }
		}

		public long NOfftimeZeros
		{
			get { return _nZeros; }
		}
	}
}
