using System;
using System.Collections;
using System.Runtime.Serialization;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Engine
{
	/// <summary>
	/// A universal class for use as a base type for all name-based lists. It 
	/// has all the functionality of a name-based list, and it implements
	/// the IPBPersist.
	/// A name-based list must have:
	///		name uniqueness checking
	///		ability to get next valid uniqueness name
	///		ability to list currently defined names
	///		support for name deletion
	///		support for op changing
	/// Any object that has name-based list will have a user-readable
	/// text field as identifier in list.
	/// This text field must be unique
	/// </summary>
	[Serializable] 
	public abstract class NameBasedLibrary: CollectionBase, IPBPersist, ISerializable, IDeserializationCallback
	{
		/// <summary>
		/// Set by Add, Remove, RemoveInstance and SortByName, and cleared by CleanDirt. IsDirty
		/// also consults the children, so this flag alone does not tell whether anything changed.
		/// </summary>
		private bool			_dirty=false;
		private string			_defaultNameSeed;
		/// <summary>
		/// Written under "NameBasedLibrary.SerVer" on every save. An archive without that entry
		/// reads back as version -1.
		/// </summary>
		private int				_serVer=1;
		/// <summary>
		/// Holds the elements only between the deserializing constructor and OnDeserialization. It
		/// is null at any other time.
		/// </summary>
		NameBasedLibraryElement[]	_eleBuffer=null;

		#region Constructor
		public NameBasedLibrary()
		{
		}



		public NameBasedLibrary(SerializationInfo info, StreamingContext context) 
		{
			string eleSerName="Elements";
			// Only archives that have no version entry, and only when a subclass supplies
			// Version0ElementDeSerName, read their elements under that key instead of "Elements".
			if (GetSerVerion(info)<0 && Version0ElementDeSerName!=null)
			{
				eleSerName=Version0ElementDeSerName;
			}
			// The elements are parked here rather than added to the list. Objects in the
			// serialized graph are only guaranteed complete once deserialization finishes, and
			// OnDeserialization moves them across then.
			_eleBuffer=(NameBasedLibraryElement[])info.GetValue(eleSerName,typeof(NameBasedLibraryElement[]));
		}


		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SetSerVersion(info);
			// The list is copied into a typed array so it is stored in the same form the
			// deserializing constructor reads back under "Elements".
			NameBasedLibraryElement[] copy =new NameBasedLibraryElement[List.Count];
			List.CopyTo(copy, 0);
			info.AddValue("Elements", copy);
		}
		void IDeserializationCallback.OnDeserialization(Object sender)
		{
			// This runs after the whole graph is restored. Elements go straight into List,
			// bypassing Add. So a load runs no name or instance checks, raises no ElementAdded and
			// does not set the dirty flag.
			foreach(NameBasedLibraryElement ele in _eleBuffer)
				List.Add(ele);
			// EndInit attaches the change handlers that Add would otherwise have attached. Without
			// it, loaded elements could be renamed to duplicate names.
			EndInit();
			_eleBuffer=null;
		}
		#endregion

		#region IPBPersist
		public virtual bool IsDirty
		{
			get
			{
				if (_dirty) return true;
				if (IsAnyChildDirty()) return true;
				return false;
			}
		}
		public virtual void CleanDirt()
		{
			_dirty=false;
			SetAllChildClean();
		}
		public virtual void SetDirty()
		{
			_dirty=true;
		}
		/// <summary>
		/// Override this function to check the dirty flag
		/// of any child IPBPersist object
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsAnyChildDirty()
		{
			// Every element is cast to IPBPersist here, so an element that does not implement it
			// makes this loop throw. Null entries are skipped.
			foreach(IPBPersist ele in List)
			{
				if (ele==null) continue;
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
			foreach(IPBPersist ele in List)
			{
				if (ele==null) continue;
				ele.CleanDirt();
			}
		}
		#endregion

		#region Events
		[Serializable]
		public class ElementRemovedEventArg: EventArgs
		{
			private NameBasedLibraryElement _element;
			public ElementRemovedEventArg(NameBasedLibraryElement element)
			{
				_element=element;
			}
			public NameBasedLibraryElement element
			{
				get
				{
					return _element;
				}
			}
		}
		public event ElementRemovedEventHandler ElementRemoved;


		[Serializable]
		public class ElementAddedEventArg: EventArgs
		{
			private NameBasedLibraryElement _element;
			public ElementAddedEventArg(NameBasedLibraryElement element)
			{
				_element=element;
			}
			public NameBasedLibraryElement element
			{
				get
				{
					return _element;
				}
			}
		}
		public event ElementAddedEventHandler ElementAdded;
		
		[Serializable]
		public class ElementNameChangedEventArg: EventArgs
		{
			private string _elementName;
			private int _index;
			public ElementNameChangedEventArg(string newName, int index)
			{
				_elementName=newName;
				_index=index;
			}
			public string Name
			{
				get
				{
					return _elementName;
				}
			}
			public int Index
			{
				get
				{
					return _index;
				}
			}
		}
		public event ElementNameChangedEventHandler ElementNameChanged;
		#endregion

		#region Retrive elements
		/// <summary>
		/// Get a element by its index in the element collection
		/// </summary>
		protected NameBasedLibraryElement this[int index]  
		{
			get  {
				return GetElement(index);
			}
		}
		
		/// <summary>
		/// Get a element by its name
		/// </summary>
		protected NameBasedLibraryElement this[string name]  
		{
			get  {
				NameBasedLibraryElement ele=GetElement(name);
				if (ele!=null) return ele;
				throw new CannotFindElementException(name);
			}
		}
		
		/// <summary>
		/// Get a element by its instance value 
		/// </summary>
		protected NameBasedLibraryElement this[Object ContainedObject]  
		{
			get  {
				return GetElement(ContainedObject);
			}
		}

		
		/// <summary>
		/// Get a item by name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected NameBasedLibraryElement GetElement(string name)
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				// Names are compared case-insensitively, so "Alpha" and "alpha" count as the same
				// name. HasNameInList, Remove(string) and GetItemIndex follow the same rule.
				if (string.Compare(ele.Name,name,true)==0)
					return ele;
			}
			return null;
		}
		/// <summary>
		/// Get a item by index in the list
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		protected NameBasedLibraryElement GetElement(int index)
		{
			return (NameBasedLibraryElement)List[index];
		}
		/// <summary>
		/// Get a item  by its ContainedObject 
		/// </summary>
		/// <param name="ContainedObject"></param>
		/// <returns></returns>
		protected NameBasedLibraryElement GetElement(object ContainedObject)
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				// Both sides are typed object, so this is reference equality. Only the very same
				// instance matches, not an equal copy.
				if (ele.Instance==ContainedObject)
					return ele;
			}
			return null;
		}
		/// <summary>
		/// Checkup function for existance of item
		/// </summary>
		/// <returns></returns>
		protected bool HasElement(string name)
		{
			NameBasedLibraryElement ele=GetElement(name);
			if (ele!=null) return true;
			return false;
		}
		#endregion

		#region Add/Remove element
		/// <summary>
		/// Add a element. The new element must
		/// (1)Provide name
		/// (2)Not have a name similar to any existing elements 
		/// (3)Not contain a object that is already container by others
		/// </summary>
		/// <param name="element"></param>
		protected void  Add(NameBasedLibraryElement element)
		{
			// All three checks run before the list changes. A rejected element leaves the list,
			// the events and the dirty flag untouched.
			if (element.Name.Length<1)
				throw new NameNotEmptyException();
			if (HasNameInList(element.Name))
				throw new NameAlreadyExistException(element.Name);
			if (HasObjectInList(element.Instance))
				throw new ObjectAlreadyExistException();

			List.Add(element);
			// These subscriptions let the library throw from inside an element's rename or
			// instance change whenever that change would break uniqueness.
			element.NameChanging+=new NameChangeEventHandler(ElementNameChanging);
			element.InstanceChanging+=new InstanceChangeEventHandler(ElementInstanceChanging);
			if (ElementAdded!=null) ElementAdded(this,new ElementAddedEventArg(element));
			SetDirty();
		}

		private void EndInit()
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				ele.NameChanging+=new NameChangeEventHandler(ElementNameChanging);
				ele.InstanceChanging+=new InstanceChangeEventHandler(ElementInstanceChanging);
			}
		}
		/// <summary>
		/// Remvoe the element by index in the collection
		/// </summary>
		/// <param name="index"></param>
		public void Remove(int index)
		{
			NameBasedLibraryElement ele=(NameBasedLibraryElement)List[index];
			Remove(ele);
		}
		/// <summary>
		/// Remove the element. It doesn't not check whether the element exist
		/// in the collection
		/// </summary>
		/// <param name="element"></param>
		protected void Remove(NameBasedLibraryElement element)
		{
			// The handlers are detached so that later renames of a removed element are no longer
			// checked against this list.
			List.Remove(element);
			element.NameChanging-=new NameChangeEventHandler(ElementNameChanging);
			element.InstanceChanging-=new InstanceChangeEventHandler(ElementInstanceChanging);
			if (ElementRemoved!=null) ElementRemoved(this,new ElementRemovedEventArg(element));
			SetDirty();
		}
		/// <summary>
		/// Remove element based on the containedObj
		/// </summary>
		/// <param name="containedObj"></param>
		public void RemoveInstance(Object containedObj)
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				if (containedObj==ele.Instance)
				{
					// It returns right after the removal, so the enumeration never continues over
					// the modified List. Only the first match is removed.
					List.Remove(ele);
					ele.NameChanging-=new NameChangeEventHandler(ElementNameChanging);
					ele.InstanceChanging-=new InstanceChangeEventHandler(ElementInstanceChanging);
					if (ElementRemoved!=null) ElementRemoved(this,new ElementRemovedEventArg(ele));
					SetDirty();
					return;
				}
			}
		}
		/// <summary>
		/// Remove the element. It doesn't not check whether the element exist
		/// in the collection
		/// </summary>
		/// <param name="name"></param>
		public virtual void Remove(string name)
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				if (string.Compare(ele.Name,name, true)==0)
				{
					// As in RemoveInstance, only the first case-insensitive match is removed
					// before returning.
					List.Remove(ele);
					ele.NameChanging-=new NameChangeEventHandler(ElementNameChanging);
					ele.InstanceChanging-=new InstanceChangeEventHandler(ElementInstanceChanging);
					if (ElementRemoved!=null) ElementRemoved(this,new ElementRemovedEventArg(ele));
					SetDirty();
					return;
				}
			}
		}
		public int GetItemIndex(string name)
		{
			foreach(NameBasedLibraryElement ele in List)
			{
				if (string.Compare(ele.Name,name,true)==0)
					return List.IndexOf(ele);
			}
			return -1;
		}
		#endregion

		#region Name funcs
		public string DefaultNameSeed
		{
			set
			{
				_defaultNameSeed=value;
			}
			get
			{
				return _defaultNameSeed;
			}
		}

		public string NextValidName
		{
			get
			{
				return GetNextValidName();
			}
		}
		#endregion

		#region Event handler
		public void ElementNameChanging(Object sender, NameBasedLibraryElement.NameChangeEventArg e)
		{
			if (e.Name.Length<1)
				throw new NameNotEmptyException();

			// A rename that only changes case, or keeps the name, is allowed because GetElement
			// returns the element itself. A name held by any other element throws, and the
			// exception reaches the code that raised NameChanging.
			if (this.HasNameInList(e.Name) && GetElement(e.Name)!=e.element) throw new NameAlreadyExistException(e.Name);
			if (ElementNameChanged!=null)
			{
				// This is the element's current position, or -1 if the element is not in this
				// list.
				int index=List.IndexOf(e.element);
				ElementNameChanged(this, new ElementNameChangedEventArg(e.Name,index));
			}
		}

		public void ElementInstanceChanging(Object sender, NameBasedLibraryElement.InstanceChangeEventArg e)
		{
			// An element that already holds e.Instance counts as well, so assigning the same
			// instance again is also rejected.
			if (this.HasObjectInList(e.Instance))
				throw new ObjectAlreadyExistException();
		}
		#endregion

		#region Sorting
		/// <summary>
		/// Sort by element name alphabetically
		/// </summary>
		public void SortByName()
		{
			// Builds the result by insertion. Each element goes to the front if it is <= the
			// current first name, to the end if it is >= the current last name, and otherwise
			// between the first neighbouring pair it falls between. These comparisons are
			// case-sensitive, unlike the name lookups.
			if (Count<1) return;
			ArrayList temp=new ArrayList();
			// The copy must be taken before List.Clear because the elements are re-inserted from
			// it. Handler subscriptions are not touched.
			temp.AddRange(this);
			// For example, names C, A, B: C goes in alone, A goes to the front giving A,C, and B
			// falls between A and C and goes in at index 1, giving A,B,C.
			string first=this[0].Name;
			string last=this[0].Name;
			List.Clear();
			foreach(NameBasedLibraryElement ele in temp)
			{
				if (string.Compare(ele.Name,first)<=0)
				{
					first=ele.Name;
					List.Insert(0,ele);
				}
				else if (string.Compare(ele.Name,last)>=0)
				{
					last=ele.Name;
					List.Add(ele);
				}
				else
				{
					int insertLoc=0;
					for (int i=0; i<List.Count-1; i++)
					{
						string fir=this[i].Name;
						string sec=this[i+1].Name;
						if (string.Compare(ele.Name,fir)>0 
							&& string.Compare(ele.Name,sec)<0)
						{
							insertLoc=i+1;
							break;
						}
					}
					List.Insert(insertLoc,ele);
				}
			}
			SetDirty();
		}
		#endregion
		
		#region serialization helpers
		/// <summary>
		/// Define the element class name used to de-serialize version 0 archive,
		/// including list and elements. If you want to open and run version 0
		/// archive, you MUST provide a non-null value of this property.
		/// If null, it means that this is a version 0 archive, and therefore it
		/// cannot open it and */will throw an exception/* when trying to serialize it.
		/// This property is only a serialization aid, will not be part of any persistent
		/// data.
		/// </summary>
		protected virtual string Version0ElementDeSerName
		{
			get
			{
				return null;
			}
		}
		#endregion
		
		#region Private functions
		private bool HasNameInList(string name)
		{
			foreach(NameBasedLibraryElement itemEle in List)
			{
				if (string.Compare(itemEle.Name,name,true)==0)
					return true;
			}
			return false;
		}
		private bool HasObjectInList(Object containedObj)
		{
			foreach(NameBasedLibraryElement itemEle in List)
			{
				if (itemEle.Instance==containedObj)
					return true;
			}
			return false;
		}
		private string GetNextValidName()
		{
			bool validnameFound=false;
			int extraValue=1;
			// Appends 1, 2, 3… to DefaultNameSeed until the result is unused. With "Pattern1" and
			// "pattern2" present, the seed "Pattern" yields "Pattern3" because the check ignores
			// case. A null seed yields plain numbers.
			string validName=DefaultNameSeed+Convert.ToString(extraValue);
			while(!validnameFound)
			{
				validName=DefaultNameSeed+Convert.ToString(extraValue);
				if (!HasNameInList(validName))
					break;
				extraValue++;
			}
			return validName;
		}
		private int GetSerVerion(SerializationInfo info)
		{
			try
			{
				// Any failure reading the entry maps to -1, which the constructor treats as an
				// archive without a version.
				return info.GetInt32("NameBasedLibrary.SerVer");
			}
			catch
			{
				return -1;
			}
		}

		private void SetSerVersion(SerializationInfo info)
		{
			info.AddValue("NameBasedLibrary.SerVer",_serVer);
		}
		#endregion
	}

}
