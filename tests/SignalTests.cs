/*
 * Verifies patterns from Burst.NewProject and checks the result messages. It then turns a good
 * pattern into a segment and a SCPI string, which Burst.Play expands into samples and marker bytes
 * for timing checks. The out overload of GetVerifySignalResult also reports whether the pulses
 * count as narrow.
 */
using System.Collections.Generic;
using Agilent.SSPGU.Hardware;
using Agilent.TMFramework;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class SignalTests
	{
		[Fact]
		public void VerifyingAGoodPatternGivesOneSuccessMessage()
		{
			VerifyResultCollection result = Burst.NewProject().GetVerifySignalResult("Burst");

			Assert.True(result.IsSucceed);
			Assert.Single(result);
			// The regular expression requires both estimates to be positive integers without
			// leading zeros.
			Assert.Matches("^Pattern: \"Burst\" verification completed. Estimated number of samples: [1-9][0-9]*, Estimated number of segments: [1-9][0-9]*$", result[0].Message);
		}

		[Fact]
		public void VerifyingReportsShortPRIAndCircularReferenceAndRefusesUnknownPatterns()
		{
			PulseBuildingProject project = Burst.NewProject();
			// 0.5 us is set to be shorter than the pulse's on time. Index 0 is reported as Item 1,
			// so messages number items from 1.
			project.RefPatternLibrary["Burst"][0].PRISecond = 0.5e-6;
			PatternGenerator outer = project.RefPatternLibrary.NewPatternGenerator("Outer");
			outer.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			// Burst and Outer now refer to each other, and the cycle is reported under the pattern
			// where verification started.
			project.RefPatternLibrary["Burst"].NewItem(MireRia.PatternItemReferenceType.Pattern, "Outer");

			VerifyResultCollection shortPri = project.GetVerifySignalResult("Burst");
			VerifyResultCollection circular = project.GetVerifySignalResult("Outer");

			Assert.False(shortPri.IsSucceed);
			Assert.Contains("Pattern: \"Burst\"->Item 1: " + StringResource.PRIShorterThanOnTime, shortPri.Descriptions);
			Assert.False(circular.IsSucceed);
			Assert.Contains("Pattern: \"Outer\"->Item 1: Invalid Pattern Reference: Burst. Circular Reference Detected", circular.Descriptions);
			// An unknown pattern name throws, instead of giving a failed result.
			Assert.Throws<VerificationException>(() => project.GetVerifySignalResult("Missing"));
		}

		[Fact]
		public void TheSequencePlaysThePatternWithAMarkerAtEachPulse()
		{
			Segment segment;
			string scpi;
			bool narrow;
			VerifyResultCollection result = Burst.NewProject().GetVerifySignalResult("Burst", out segment, out scpi, out narrow);

			Assert.True(result.IsSucceed);
			Assert.StartsWith(":rad:arb:seq:swav \"Burst\",\"Burst\",", scpi);
			Assert.Equal("Burst", segment.Name);
			Complex[] samples;
			byte[] markers;
			Burst.Play(segment, scpi, out samples, out markers);
			Assert.Equal(6000, samples.Length);  // 60 us at 100 MHz

			// The pulse marker (event 3) rises 50 ns (the event delay) after each pulse starts
			List<int> pulseStarts = new List<int>();
			List<int> markerEdges = new List<int>();
			for (int i = 1; i < samples.Length; i++)
			{
				if (Burst.Magnitude(samples[i - 1]) == 0 && Burst.Magnitude(samples[i]) > 0)
					pulseStarts.Add(i);
				if ((markers[i - 1] & 4) == 0 && (markers[i] & 4) != 0)
					markerEdges.Add(i);
			}
			Assert.Equal(5, markerEdges.Count);
			for (int p = 0; p < 3; p++)
				Assert.Equal(pulseStarts[p] + 5, markerEdges[p]);
			// The edges after the first come 1000, 2000, 3000 and 3500 samples later, which is 10,
			// 20, 30 and 35 us at 100 MHz.
			Assert.Equal(new int[] { 1000, 2000, 3000, 3500 }, markerEdges.ConvertAll(edge => edge - markerEdges[0]).GetRange(1, 4));
			Assert.False(narrow);
		}

		[Fact]
		public void ANestedPatternEndingInAnOffTimePlaysForTheNestingPRI()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternItemGenerator nested = project.RefPatternLibrary.NewPatternGenerator("Outer").NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			// Burst alone plays for 60 us, so a 100 us PRI is expected to fill the rest of each
			// repeat with 40 us of off time.
			nested.PRISecond = 100e-6;
			nested.NRepeat = 2;

			Segment segment;
			string scpi;
			bool narrow;
			Assert.True(project.GetVerifySignalResult("Outer", out segment, out scpi, out narrow).IsSucceed);

			Complex[] samples;
			byte[] markers;
			Burst.Play(segment, scpi, out samples, out markers);
			Assert.Equal(20000, samples.Length);  // 2 x 100 us at 100 MHz
		}

		[Fact]
		public void PulsesUnderOneMicrosecondAreAllNarrow()
		{
			PulseBuildingProject project = Burst.NewProject();
			// Both of the fixture's pulses get a 0.5 us width, below the limit the test name
			// gives; with their original widths the flag was false.
			foreach (string name in new string[] { "Trapezoid", "Cosine" })
				project.RefPulseLibrary[name].RefPulseGenerator.ShapeGenerator.Template.WidthTimeAt100_Sec = 0.5e-6;

			Segment segment;
			string scpi;
			bool narrow;
			project.GetVerifySignalResult("Burst", out segment, out scpi, out narrow);

			Assert.True(narrow);
		}
	}
}
