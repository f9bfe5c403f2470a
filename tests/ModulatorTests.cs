/*
 * Compares the samples the instrument would play for Burst and for variants of it. A phase offset
 * must rotate only the offset item's samples, and an AM step modulator with no steps must change
 * nothing. Signal verifies a pattern and expands its sequence into played samples through
 * Burst.Play. The chirp tests measure instantaneous frequency across a trapezoid's plateau and
 * check that chirps over the rate and deviation limits are refused.
 */
using System;
using Agilent.SSPGU.Hardware;
using Agilent.TMFramework;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class ModulatorTests
	{
		/// <summary>
		/// Fails the test if verification fails, since the segment would then be missing.
		/// </summary>
		static Complex[] Signal(PulseBuildingProject project, string patternName)
		{
			Segment segment;
			string scpi;
			bool narrow;
			Assert.True(project.GetVerifySignalResult(patternName, out segment, out scpi, out narrow).IsSucceed);
			Complex[] samples;
			byte[] markers;
			Burst.Play(segment, scpi, out samples, out markers);
			return samples;
		}

		[Fact]
		public void APhaseOffsetRotatesEverySampleOfTheItem()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator rotated = project.RefPatternLibrary.NewPatternGenerator("Rotated");
			// Item 1 of the copy is the Cosine item.
			rotated.Copy(project.RefPatternLibrary["Burst"]);
			rotated[1].PhaseOffsetRad = 0.7;

			Complex[] plain = Signal(project, "Burst");
			Complex[] turned = Signal(project, "Rotated");

			Assert.Equal(plain.Length, turned.Length);
			double cos = Math.Cos(0.7), sin = Math.Sin(0.7);
			int changed = 0;
			for (int i = 0; i < plain.Length; i++)
			{
				// At 100 MHz the Trapezoid item takes 3 x 10 us = 3000 samples, and the Cosine
				// item the next 2 x 5 us = 1000.
				bool cosineItem = i >= 3000 && i < 4000;
				double I = cosineItem ? plain[i].Real * cos - plain[i].Imaginary * sin : plain[i].Real;
				double Q = cosineItem ? plain[i].Imaginary * cos + plain[i].Real * sin : plain[i].Imaginary;
				Assert.Equal(I, turned[i].Real, 12);
				Assert.Equal(Q, turned[i].Imaginary, 12);
				if (turned[i].Real != plain[i].Real) changed++;
			}
			// Makes sure the rotated item really holds signal, so the loop doesn't pass on zeros
			// alone.
			Assert.True(changed > 100);
		}

		[Fact]
		public void AnAMStepModulatorWithoutStepsLeavesThePulseAsItIs()
		{
			PulseBuildingProject project = Burst.NewProject();
			Complex[] plain = Signal(project, "Burst");

			project.RefPulseLibrary["Trapezoid"].RefPulseGenerator.Modulation = new IQModulator_AM_Step();

			Assert.Equal(plain, Signal(project, "Burst"));
		}

		[Theory]
		[InlineData(MireRia.FMChirpDeviationType.Ascending, -1)]
		[InlineData(MireRia.FMChirpDeviationType.Descending, 1)]
		public void AChirpSweepsTheFrequencyAcrossThePlateau(MireRia.FMChirpDeviationType direction, int startSign)
		{
			const double rate = 100e6, deviation = 10e6;
			PulseBuildingProject project = Burst.NewProject();
			PulseGenerator trapezoid = project.RefPulseLibrary["Trapezoid"].RefPulseGenerator;
			((Envelope_Std)trapezoid.ShapeGenerator.Template).SetProfileParams(100e-9, 100e-9, 2e-6);
			trapezoid.Modulation = new IQModulator_FM_Chirp(deviation, direction);

			Complex[] samples = Signal(project, "Burst");

			// 10 samples at 100 MHz are 100 ns, which puts start on the first plateau sample.
			int start = Array.FindIndex(samples, s => Burst.Magnitude(s) > 0) + 10;  // after the 100 ns rise
			Func<int, double> frequency = k =>
			{
				Complex a = samples[start + k], b = samples[start + k + 1];
				// The angle of b times the conjugate of a is the phase step between neighbours.
				// Multiplied by rate / 2π it gives the frequency in Hz.
				return Math.Atan2(b.Imaginary * a.Real - b.Real * a.Imaginary, b.Real * a.Real + b.Imaginary * a.Imaginary) * rate / (2 * Math.PI);
			};
			// An ascending chirp starts at −deviation / 2 = −5 MHz and a descending one at +5 MHz.
			Assert.Equal(startSign * deviation / 2, frequency(-5), 3);   // the rise holds the start frequency
			Assert.Equal(startSign * deviation / 2, frequency(0), 3);
			// Around the middle of the 200-sample plateau the frequencies are symmetric about
			// zero, so the two neighbours cancel.
			Assert.Equal(0, frequency(100) + frequency(99), 3);
			Assert.Equal(-startSign * deviation / 2, frequency(199), 3);
			Assert.Equal(-startSign * deviation / 2, frequency(205), 3);  // the fall holds the end frequency
		}

		[Fact]
		public void ChirpsOverTheRateAndDeviationLimitsAreRefused()
		{
			PulseBuildingProject project = Burst.NewProject();
			PulseGenerator trapezoid = project.RefPulseLibrary["Trapezoid"].RefPulseGenerator;
			trapezoid.ShapeGenerator.Template.WidthTimeAt100_Sec = 0.1e-6;
			trapezoid.Modulation = new IQModulator_FM_Chirp(10e6, MireRia.FMChirpDeviationType.Ascending);

			VerifyResultCollection result = project.GetVerifySignalResult("Burst");

			// 10 MHz over 0.1 us is 100 MHz/us, above the 80 MHz/us allowed.
			Assert.Equal(new string[] { "Pulse: \"Trapezoid\": Chirp Range Must be Less Than or Equal to 80MHz/uSec" }, result.Descriptions);
			// A deviation of 41 MHz is refused when constructed, and a negative one when set.
			Assert.Throws<InvalidParameterException>(() => new IQModulator_FM_Chirp(41e6, MireRia.FMChirpDeviationType.Ascending));
			Assert.Throws<InvalidParameterException>(() => new IQModulator_FM_Chirp().DeviationHz = -1);
		}
	}
}
