/*
 * Typed list of SequenceDescriptionItem entries, appended in sequence order and read back by
 * index.
 */
using System.Collections;

namespace SolleTix.Engine
{
	internal class SequenceDescriptionCollection : CollectionBase
	{
		public SequenceDescriptionCollection()
		{
		}

		public void Add(SequenceDescriptionItem item)
		{
			base.List.Add(item);
		}

		public SequenceDescriptionItem this[int index]
		{
			get
			{
				return (SequenceDescriptionItem)base.List[index];
			}
		}

	}
}
