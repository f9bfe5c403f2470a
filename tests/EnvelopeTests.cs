using System;
using Agilent.SSPGU.Hardware;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class EnvelopeTests
	{
		const double Rate = 100e6;
		static readonly double Amplitude = Math.Sqrt(2) / 2;

		static IQData Profile(EnvelopeGenerator generator)
		{
			double error;
			return generator.CreateEnvelope().GetProfile(Rate, out error);
		}

		[Fact]
		public void TrapezoidalRampsLinearlyToThePlateau()
		{
			IQData profile = Profile(new EnvelopeGenerator_Trapezoidal());

			// At 100 MHz one sample is 10 ns, so 3 rise samples + 100 plateau + 3 fall samples =
			// 106.
			Assert.Equal(106, profile.Length);  // 30 ns + 1 us + 30 ns
			// The linear ramp starts at a third of the plateau and reaches it by index 3.
			Assert.Equal(Amplitude / 3, profile.I[0], 12);
			Assert.Equal(Amplitude, profile.I[3], 12);
			Assert.Equal(Amplitude, profile.Q[102], 12);
			Assert.Equal(Amplitude / 3, profile.Q[105], 12);
		}

		[Fact]
		public void RaisedCosineRisesFromZeroToThePlateau()
		{
			IQData profile = Profile(new EnvelopeGenerator_RaisedCosine());

			Assert.Equal(106, profile.Length);
			Assert.Equal(0, profile.I[0], 6);
			Assert.Equal(Amplitude / 4, profile.I[1], 6);
			Assert.Equal(Amplitude, profile.I[50], 12);
			Assert.Equal(0, profile.Q[105], 6);
		}

		[Fact]
		public void CustomProfileIsScaledToItsPeak()
		{
			EnvelopeGenerator_CustomProfile generator = new EnvelopeGenerator_CustomProfile();
			// Peak 4 maps to Amplitude, so the sample 2 becomes Amplitude / 2.
			generator.Template.SetData(new double[] { 0, 2, 4, 1 });

			IQData profile = Profile(generator);

			Assert.Equal(4, profile.Length);
			Assert.Equal(Amplitude / 2, profile.I[1], 12);
			Assert.Equal(Amplitude, profile.I[2], 12);
			Assert.Equal(profile.I, profile.Q);
		}

		[Fact]
		public void CustomIQIsNormalizedToPeakMagnitudeOne()
		{
			EnvelopeGenerator_CustomIQ generator = new EnvelopeGenerator_CustomIQ();
			// The peak magnitude, at sample 1, is sqrt(3² + 4²) = 5. Dividing by it gives 0.6 and
			// 0.8, and the last sample's Q of 2 gives 0.4.
			generator.Template.SetIQData(new double[] { 0, 3, 0 }, new double[] { 0, 4, 2 });

			IQData profile = Profile(generator);

			Assert.Equal(new double[] { 0, 0.6, 0 }, profile.I);
			Assert.Equal(new double[] { 0, 0.8, 0.4 }, profile.Q);
		}

		[Fact]
		public void CustomProfileAtAnotherSamplingRateIsRefused()
		{
			PulseBuildingProject project = Burst.NewProject();
			EnvelopeGenerator_CustomProfile generator = new EnvelopeGenerator_CustomProfile();
			// 50 MHz differs from the 100 MHz rate the profiles above are built at.
			generator.Template.SamplingRateHz = 50e6;
			generator.Template.SetData(new double[100]);
			project.RefPulseLibrary["Cosine"].RefPulseGenerator.ShapeGenerator = generator;

			Segment segment;
			string scpi;
			bool narrow;
			VerifyResultCollection result = project.GetVerifySignalResult("Burst", out segment, out scpi, out narrow);

			Assert.False(result.IsSucceed);
			// A failed verification hands back no segment.
			Assert.Null(segment);
			Assert.Contains(StringResource.CustomProfileSamplingRateNotMatch, result[0].Message);
		}
	}
}
