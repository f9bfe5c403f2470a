using System;

namespace SolleTix
{
	/// <summary>
	/// Holds only the version constant; instances carry no state.
	/// </summary>
	internal class AppVersionInfo
	{
		// Assembly versioning information - Only applicable to this assembly
        public const string Version = "1.0.50.0";
        public AppVersionInfo()
        {
        }
    }
}
