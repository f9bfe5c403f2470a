// Stand-in for Agilent.SSPGU.Hardware.CorrectionNotAvailableException of the maker's driver library, which can't be had.
using System;

namespace Agilent.SSPGU.Hardware
{
	/// <summary>
	/// Thrown when a correction is asked for before the instrument has been calibrated
	/// </summary>
	public class CorrectionNotAvailableException : Exception
	{
		public CorrectionNotAvailableException(string message) : base(message)
		{
		}
	}
}
