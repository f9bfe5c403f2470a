/*
 * Declares a dirty-flag contract: read IsDirty, mark with SetDirty, clear with CleanDirt.
 */
namespace SolleTix
{
	internal interface IPBPersist
	{
		bool IsDirty{get;}
		void CleanDirt();
		void SetDirty();
	}
}
