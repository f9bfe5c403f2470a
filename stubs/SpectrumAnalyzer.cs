// Stand-in for Agilent.SSPGU.Hardware.SpectrumAnalyzer of the maker's driver library, which can't be had:
// a simulated analyzer that opens no bus.
using System;

namespace Agilent.SSPGU.Hardware
{
	/// <summary>
	/// A simulated spectrum analyzer
	/// </summary>
	public class SpectrumAnalyzer
	{
		public delegate string ValidateSupportDelegate(SpectrumAnalyzer sa);

		private readonly string _resourceName;

		private SpectrumAnalyzer(string resourceName)
		{
			_resourceName = resourceName;
		}

		/// <summary>
		/// Connect to the simulated analyzer at a VISA resource name
		/// </summary>
		public static SpectrumAnalyzer Connect(string resourceName, ValidateSupportDelegate validate, bool reset)
		{
			SpectrumAnalyzer sa = new SpectrumAnalyzer(resourceName);
			if (validate != null)
			{
				string message = validate(sa);
				if (message != null)
					throw new InvalidOperationException(message);
			}
			return sa;
		}

		public string ResourceName
		{
			get { return _resourceName; }
		}
	}
}
