/*
 * Represents the IQ data of one reference pulse at one sampling rate: the constructor only
 * estimates size and sub-sample error, and the data is generated on the first GetData call and
 * cached.
 */
using System;

namespace SolleTix.Engine {
	// Pattern (Compression) -------------------------

	internal class CompressionWFMDataBlock
	{
		public bool FromSamePulse(Pulse pulse)
		{
			if ((_refPulse == null))
			{
				return false;
			}
			if (_refPulse.IsEqualTo(pulse))
			{
				return true;
			}
			return false;
		}

		private PBSegment _data = null;
		private double _errorPts = 0;
		private double _samplingRateHz = 100000000;

		private int _estSize = 0;
		private Pulse _refPulse = null;

		public CompressionWFMDataBlock(Pulse refPulse, double samplingRateHz)
		{
			_samplingRateHz = samplingRateHz;
			_refPulse = refPulse;
			// Estimate Basic structure properties
			double err = 0;
			_estSize = refPulse.GetEstDataSize(samplingRateHz, out err);
			_errorPts = err * samplingRateHz;
		}

		public bool IsEqualTo(CompressionWFMDataBlock block)
		{
			if (_refPulse == (block._refPulse))
			{
				return true;
			}
			if (_refPulse.IsEqualTo(block._refPulse))
			{
				return true;
			}
			return false;
		}

		public double IQDataError_NSamples
		{
			get { return _errorPts; }
		}

		public int NSamples
		{
			get { return _estSize; }
		}

		public PBSegment GetData()
		{
			if ((_data == null))
			{
				double error = 0;
				IQData iqdata = _refPulse.GetIQData(_samplingRateHz, out error);
				_data = new PBSegment(iqdata);

				double errPts = error * _samplingRateHz;
				// Generated data must match the constructor's estimate in size and error;
				// otherwise the cache is cleared and UnexpectedException is thrown.
				if ((_data.Length != _estSize) || (Math.Abs(_errorPts - errPts) > 1e-12))
				{
					_data = null;
					throw new Engine.Exceptions.UnexpectedException(StringResource.IncorrectEstimation);
				}

				// Callers get a clone, not the cached segment.
				return _data.Clone();
			}
			else
			{
				return _data.Clone();
			}
		}
	}
}
