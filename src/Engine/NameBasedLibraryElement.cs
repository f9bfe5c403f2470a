/*
 * Holds a name and an optional contained object as one entry of a name-based list, and lets an
 * owning list veto changes to either. Each setter raises a changing event before storing the new
 * value, so a handler that throws leaves the old value in place, and the dirty flag is set only
 * after the value is stored. Dirty checks and cleaning reach through to the contained object when
 * it implements IPBPersist.
 */
using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
	[Serializable]
	public abstract class NameBasedLibraryElement: PBPersist, ISerializable
	{
		#region Member data
		private string _name;
		private Object containedObj;
		#endregion

		#region Constructor
		public NameBasedLibraryElement()
		{
		}
		
		public NameBasedLibraryElement(string name)
		{
			_name=name;
		}

		public NameBasedLibraryElement(string name, Object instance)
		{
			_name=name;
			containedObj=instance;
		}

		public NameBasedLibraryElement(SerializationInfo info, StreamingContext context) 
		{
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}
		#endregion

		#region Name and Value
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Comparison here is case-sensitive, so renaming "Foo" to "foo" still raises
				// NameChanging, even though the list compares names ignoring case.
				if (string.Compare(_name,value)==0) return;
				if (this.NameChanging!=null) NameChanging(this, 
												 new NameChangeEventArg(value,this));
				_name=value;
				SetDirty();
			}
		}

		public virtual Object Instance
		{
			get
			{
				return containedObj;
			}
			set
			{
				// Reference equality: assigning the same object again returns early, with no event
				// and no dirty flag.
				if (containedObj==value) return;
				if (this.InstanceChanging!=null) InstanceChanging(this,
													   new InstanceChangeEventArg(value, this));
				containedObj=value;
				SetDirty();
			}
		}
		#endregion

		#region Events
		[Serializable]
		public class NameChangeEventArg: EventArgs
		{
			private string _name;
			private NameBasedLibraryElement _element;
			public NameChangeEventArg(string name, NameBasedLibraryElement element)
			{
				_name=name;
				_element=element;
			}
			public string Name
			{
				get 
				{
					return _name;
				}
			}
			public NameBasedLibraryElement element
			{
				get 
				{
					return _element;
				}
			}
		}
		public event NameChangeEventHandler NameChanging;

		
		[Serializable]
		public class InstanceChangeEventArg: EventArgs
		{
			private Object _containedObject;
			private NameBasedLibraryElement _element;
			public InstanceChangeEventArg(Object containedObject, NameBasedLibraryElement element)
			{
				_containedObject=containedObject;
				_element=element;
			}

			public Object Instance
			{
				get
				{
					return _containedObject;
				}
			}
			public NameBasedLibraryElement element
			{
				get 
				{
					return _element;
				}
			}
		}
		public event InstanceChangeEventHandler InstanceChanging;
		#endregion

		/// <summary>
		/// Dirty if the base reports a dirty child, or if the contained object implements
		/// IPBPersist and is itself dirty; other instance types count as clean.
		/// </summary>
		protected override bool IsAnyChildDirty()
		{
			if (base.IsAnyChildDirty()) 
				return true;
			IPBPersist persist=Instance as IPBPersist;
			if (persist==null) return false;
			return persist.IsDirty;
		}

		protected override void SetAllChildClean()
		{
			base.SetAllChildClean();
			IPBPersist persist=Instance as IPBPersist;
			if (persist ==null) return;
			persist.CleanDirt();
		}
	}
}
