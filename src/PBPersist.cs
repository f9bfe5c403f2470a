namespace SolleTix
{
    /// <summary>
    /// Base class providing interface for persistance of data.
    /// </summary>
    public class PBPersist : IPBPersist
    {
        /// <summary>
        /// Indicates whether the instance is dirty.
        /// </summary>
        public virtual bool IsDirty
        {
            // Dirty if this object's own flag is set or any child reports dirty. The base class
            // has no children, so only the flag counts here.
            get 
            {
                if (_dirty)
                    return true;

                if (IsAnyChildDirty())
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Clean dirt. This will also clean children.
        /// </summary>
        public virtual void CleanDirt()
        {
            // Clears this object's own flag, then its children. Subclasses with children must
            // override both IsAnyChildDirty and SetAllChildClean.
            _dirty = false;
            SetAllChildClean();
        }

        /// <summary>
        /// Mark the object to be dirty.
        /// </summary>
        public virtual void SetDirty()
        {
            // Sets only this object's flag. Children are not marked.
            _dirty = true;
        }

        /// <summary>
        /// Indicates whether any of the child object is dirty.
        /// </summary>
        /// <returns>True or false</returns>
        protected virtual bool IsAnyChildDirty()
        {
            return false;
        }

        /// <summary>
        /// Set all children to clean
        /// </summary>
        protected virtual void SetAllChildClean()
        {
            //do nothing
        }


        private bool _dirty = false;
    }

}
