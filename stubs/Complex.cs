// Stand-in for Agilent.TMFramework.Complex of the maker's driver library, which can't be had:
// only the members that the engine calls.
namespace Agilent.TMFramework
{
	/// <summary>
	/// A complex value, one I/Q sample
	/// </summary>
	public struct Complex
	{
		private readonly double _real;
		private readonly double _imaginary;

		public Complex(double real, double imaginary)
		{
			_real = real;
			_imaginary = imaginary;
		}

		public double Real
		{
			get { return _real; }
		}

		public double Imaginary
		{
			get { return _imaginary; }
		}
	}
}
