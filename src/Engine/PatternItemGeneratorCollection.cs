using System;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	/// <summary>
	/// PatternItemGeneratorCollection hold a collection of PatternItemGenerator
	/// objects.
	/// PatternItemGenerator are unqiue and cannot be replicated within
	/// PatternItemGeneratorCollections.
	/// 
	/// PatternItemGeneratorCollection implements the IPBPersist.
	/// </summary>
	[Serializable]
	public class PatternItemGeneratorCollection:System.Collections.CollectionBase,
						ISerializable, IPBPersist, IDeserializationCallback
	{
		#region Constructor
		private bool _dirty=false;
		public PatternItemGeneratorCollection()
		{
		}

		#endregion

		#region Serialization
		/// <summary>
		/// Holds the deserialized items until OnDeserialization. During the serialization
		/// constructor the object graph may not be fully restored yet.
		/// </summary>
		PatternItemGenerator[] _itemBuffer=null;
		public PatternItemGeneratorCollection(SerializationInfo info, StreamingContext context) 
		{
			try
			{
				_itemBuffer=(PatternItemGenerator[])info.GetValue("Items",typeof(PatternItemGenerator[]));
			}
			catch
			{}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The items are copied into a typed array so the stream holds a single array value.
			PatternItemGenerator[] items=new PatternItemGenerator[List.Count];
			List.CopyTo(items, 0);
			info.AddValue("Items", items);
		}
		void IDeserializationCallback.OnDeserialization(Object sender)
		{
			if (_itemBuffer==null) return;
			for(int i=0; i<_itemBuffer.Length; i++)
			{
				List.Add(_itemBuffer[i]);
			}
			// The buffer is cleared so a repeated callback does not add the items twice.
			_itemBuffer=null;
		}
		#endregion
		#region Defined operations
		/// <summary>
		/// Define how to copy content from one collection to another
		/// </summary>
		/// <param name="newParent"></param>
		/// <param name="copy"></param>
		public void Copy( PatternGenerator newParent, PatternItemGeneratorCollection copy)
		{
			// Clears first, then adds new copies bound to newParent. The source items are left
			// unchanged.
			List.Clear();
			foreach(PatternItemGenerator item in copy)
			{
				List.Add(new PatternItemGenerator(newParent,item));
			}
			SetDirty();
		}
		/// <summary>
		/// Add a new pattern item to the end of collection
		/// </summary>
		/// <param name="patternItemGenerator"></param>
		public void Add(PatternItemGenerator patternItemGenerator)
		{
			List.Add(patternItemGenerator);
			SetDirty();
		}
		/// <summary>
		/// Insert a new pattern item to the given position
		/// </summary>
		/// <param name="index"></param>
		/// <param name="patternItemGenerator"></param>
		public void Insert(int index, PatternItemGenerator patternItemGenerator)
		{
			// index == Count is allowed and appends.
			if (index<0 || index>List.Count) throw new Exceptions.IndexOutOfRangeException();
			List.Insert(index,patternItemGenerator);
			SetDirty();
		}

		/// <summary>
		/// Remove a item from the given position
		/// </summary>
		/// <param name="index"></param>
		public PatternItemGenerator Remove(int index)
		{
			verifyIndex(index);
			PatternItemGenerator temp=(PatternItemGenerator)List[index];
			List.RemoveAt(index);
			SetDirty();
			return temp;
		}
		/// <summary>
		/// Moves patternItemGenerator from fromIndex to toIndex
		/// </summary>
		/// <param name="fromIndex"></param>
		/// <param name="toIndex"></param>
		public void Move(int fromIndex, int toIndex)
		{
			verifyIndex(fromIndex);
			// Both indexes are checked against the count before removal. toIndex then applies to
			// the shortened list, so moving 1 to 3 in five items leaves the item at index 3.
			verifyIndex(toIndex);
			PatternItemGenerator patternItemGenerator=this[fromIndex];
			List.RemoveAt(fromIndex);
			Insert(toIndex, patternItemGenerator);
			SetDirty();
		}
		/// <summary>
		/// Remove ALL items pointing to a pattern, subpattern or template
		/// </summary>
		/// <param name="refType"></param>
		/// <param name="refName"></param>
		/// <returns>The removed items</returns>
		public PatternItemGenerator[] Remove(MireRia.PatternItemReferenceType refType, string refName)
		{
			System.Collections.ArrayList removedItems=new System.Collections.ArrayList();
			// Matches are collected first, because List cannot change during the foreach. Names
			// are compared case-insensitively.
			foreach(PatternItemGenerator item in List)
			{
				if (item.RefType == refType &&
					string.Compare(item.RefName, refName, true)==0)
					removedItems.Add(item);
			}
			for (int i=removedItems.Count-1;i>=0;i--)
			{
				List.Remove(removedItems[i]);
			}
			// The collection is marked dirty even when nothing matched.
			SetDirty();
			return (PatternItemGenerator[])removedItems.ToArray(typeof(PatternItemGenerator));
		}

		/// <summary>
		/// Remove a item
		/// </summary>
		/// <param name="item"></param>
		public void Remove(PatternItemGenerator item)
		{
			List.Remove(item);
			SetDirty();
		}
		/// <summary>
		/// Get a pattern item at given position
		/// </summary>
		public PatternItemGenerator this[int index]
		{
			get
			{
				if (index>=List.Count) throw new Exceptions.IndexOutOfRangeException();
				return (PatternItemGenerator)List[index];
			}
		}
		
		/// <summary>
		/// Get index of pattern item inside the collection
		/// </summary>
		/// <param name="patternItemGenerator"></param>
		/// <returns></returns>
		public int IndexOf(PatternItemGenerator patternItemGenerator)
		{
			// Returns the first match, or -1 when the item is absent.
			int index=0;
			foreach(PatternItemGenerator p in List)
			{
				if (p==patternItemGenerator)
					return index;
				index++;
			}
			return -1;
		}

		public int[] IndexesOf(MireRia.PatternItemReferenceType refType, string refName)
		{
			System.Collections.ArrayList indexes=new System.Collections.ArrayList();
			int index=0;
			foreach(PatternItemGenerator i in List)
			{
				if (i.RefType==refType &&
					string.Compare(i.RefName,refName,true)==0)
				{
					indexes.Add(index);
				}
				index++;
			}
			return (int[])indexes.ToArray(typeof(int));
		}
		#endregion

		#region IPBPersist Members
		public virtual bool IsDirty
		{
			get
			{
				// Dirty when the collection itself or any item has changed.
				if (_dirty) return true;
				if (IsAnyChildDirty()) return true;
				return false;
			}
		}

		public virtual void CleanDirt()
		{
			_dirty=false;
			// Clears both the collection's own flag and every item's flag.
			SetAllChildClean();
		}

		public virtual void SetDirty()
		{
			// Marks only the collection. The items keep their own flags.
			_dirty=true;
		}

		/// <summary>
		/// Override this function to check the dirty flag
		/// of any child IPBPersist object
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsAnyChildDirty()
		{
			foreach(PatternItemGenerator ele in List)
			{
				if (ele.IsDirty)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Clean dirty flag to all child elements and iself
		/// </summary>
		protected virtual void SetAllChildClean()
		{
			foreach(PatternItemGenerator ele in List)
			{
				ele.CleanDirt();
			}
		}
		#endregion
		#region Private functionality
		private void verifyIndex(int index)
		{
			if (index<0 || index >=List.Count)
				throw new Exceptions.IndexOutOfRangeException();
		}
		#endregion
	}
}
