/*
 * Checks the timing rules of patterns. An item lasts its PRI times NRepeat, positions add up
 * earlier durations, off times set their own duration, and nested patterns count their PRI, not
 * their width. It tests that ExpandItem keeps width and pulse starts, that Copy and SigProps.Copy
 * carry items and signal settings, and that a new item needs a pulse. It also checks that circular
 * or missing references are reported.
 */
using System.Collections.Generic;
using Agilent.SSPGU.Hardware;
using Agilent.TMFramework;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class PatternTests
	{
		[Fact]
		public void ItemsReferencePulsesNestedPatternsAndOffTimes()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator burst = project.RefPatternLibrary["Burst"];
			PatternGenerator train = project.RefPatternLibrary.NewPatternGenerator("Train");
			PatternItemGenerator off = train.NewItem(MireRia.PatternItemReferenceType.Off, "");
			off.DurationSec = 4e-6;
			PatternItemGenerator nested = train.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			nested.PRISecond = 100e-6;
			nested.NRepeat = 2;

			// 3 x 10 us + 2 x 5 us + 20 us = 60 us.
			Assert.Equal(60e-6, burst.EstWidth_Second, 15);
			Assert.Equal(30e-6, burst[0].DurationSec, 15);
			// Item 1 starts after item 0's 30 us, and item 2 after a further 2 x 5 us, at 40 us.
			Assert.Equal(30e-6, burst.GetPosition_Sec(burst[1]), 15);
			Assert.Equal(40e-6, burst.GetPosition_Sec(burst[2]), 15);
			// An off item plays once, and its PRI is its duration.
			Assert.Equal(1, off.NRepeat);
			Assert.Equal(4e-6, off.PRISecond, 15);
			// 100 us PRI x 2 repeats = 200 us, after a 4 us off: 204 us in all.
			Assert.Equal(200e-6, nested.DurationSec, 15);
			Assert.Equal(204e-6, train.EstWidth_Second, 15);
			Assert.Equal(4e-6, train.GetPosition_Sec(nested), 15);
			// The nested pattern's own width, not its 100 us PRI.
			Assert.Equal(60e-6, nested.EstObjectFullWidthSec, 15);
		}

		[Fact]
		public void OffTimeItemsRefuseThePulseSettings()
		{
			PatternItemGenerator off = Burst.NewProject().RefPatternLibrary["Burst"][2];

			// Off items take a duration only. Pulse items derive theirs from PRI and NRepeat, so
			// setting it is refused too.
			Assert.Throws<System.InvalidOperationException>(() => off.PRISecond = 1e-6);
			Assert.Throws<System.InvalidOperationException>(() => off.NRepeat = 2);
			Assert.Throws<System.InvalidOperationException>(() => off.Parent[0].DurationSec = 1e-6);
		}

		[Fact]
		public void ExpandItemReplacesRepeatsByItems()
		{
			PatternGenerator burst = Burst.NewProject().RefPatternLibrary["Burst"];

			// The 3-repeat Trapezoid item becomes three single items, giving 3 + 1 + 1 = 5 items
			// and the same 60 us.
			burst.ExpandItem(0);

			Assert.Equal(5, burst.ItemCount);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal("Trapezoid", burst[i].RefName);
				Assert.Equal(1, burst[i].NRepeat);
				Assert.Equal(10e-6, burst[i].PRISecond, 15);
			}
			Assert.Equal("Cosine", burst[3].RefName);
			Assert.Equal(60e-6, burst.EstWidth_Second, 15);
		}

		[Fact]
		public void ExpandingANestedPatternKeepsItsTimeAndItsSignal()
		{
			// Burst repeats its items and ends in an off time, which takes no frequency offset
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator outer = project.RefPatternLibrary.NewPatternGenerator("Outer");
			PatternItemGenerator nested = outer.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			nested.PRISecond = 100e-6;
			nested.NRepeat = 2;
			nested.FrequencyOffsetHz = 1e6;
			outer.NewItem(MireRia.PatternItemReferenceType.Pulse, "Trapezoid").PRISecond = 10e-6;
			List<int> before = PulseStarts(project);

			outer.ExpandItem(0);

			// The width is 2 x 100 us + 10 us for the trailing Trapezoid.
			Assert.Equal(13, outer.ItemCount);
			Assert.Equal(210e-6, outer.EstWidth_Second, 15);
			// The same sample count and pulse starts show that expanding changed neither timing
			// nor length.
			Assert.Equal(before, PulseStarts(project));
		}

		/// <summary>
		/// The sample count and then the pulse starts of the signal built for "Outer"
		/// </summary>
		static List<int> PulseStarts(PulseBuildingProject project)
		{
			Segment segment;
			string scpi;
			bool narrow;
			Assert.True(project.GetVerifySignalResult("Outer", out segment, out scpi, out narrow).IsSucceed);
			Complex[] samples;
			byte[] markers;
			Burst.Play(segment, scpi, out samples, out markers);
			// The count comes first, so a change of length also fails the comparison.
			List<int> starts = new List<int> { samples.Length };
			// A start is a zero-magnitude sample followed by a non-zero one, so a pulse starting
			// at sample 0 is not counted.
			for (int i = 1; i < samples.Length; i++)
				if (Burst.Magnitude(samples[i - 1]) == 0 && Burst.Magnitude(samples[i]) > 0)
					starts.Add(i);
			return starts;
		}

		[Fact]
		public void ACopyOfAPatternKeepsItsItemsAndSignalSettings()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator burst = project.RefPatternLibrary["Burst"];
			burst.SigProps.PulseModulatorOn = false;
			burst.SigProps.AmplitudeDBm = -100;
			burst[0].EnablePulseGate = false;
			PatternGenerator copy = project.RefPatternLibrary.NewPatternGenerator("Copy");
			copy.SigProps.AttenuatorHold = true;

			// Copy takes the items, and SigProps.Copy takes the signal settings.
			copy.Copy(burst);
			copy.SigProps.Copy(burst.SigProps);

			Assert.Equal(3, copy.ItemCount);
			Assert.False(copy[0].EnablePulseGate);
			Assert.False(copy.SigProps.PulseModulatorOn);
			Assert.Equal(-100, copy.SigProps.AmplitudeDBm);
			Assert.Equal(burst.SigProps.Attenuation, copy.SigProps.Attenuation);
			// The copy's own AttenuatorHold of true was overwritten by Burst's setting.
			Assert.False(copy.SigProps.AttenuatorHold);
		}

		[Fact]
		public void NewItemNeedsAPulseInTheLibrary()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			project.New("empty");
			PatternGenerator pattern = project.RefPatternLibrary.NewPatternGenerator();

			// With no pulse in the library, a default item has nothing to reference.
			Assert.Throws<InvalidOperationException>(() => pattern.NewItem());
		}

		[Fact]
		public void CircularNestingIsRefused()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator outer = project.RefPatternLibrary.NewPatternGenerator("Outer");
			outer.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			PatternGenerator burst = project.RefPatternLibrary["Burst"];

			// Outer already holds Burst, so Burst referencing Outer would be a cycle, and so would
			// Burst referencing itself.
			Assert.False(burst.ValidateItemRef(MireRia.PatternItemReferenceType.Pattern, "Outer"));
			Assert.False(burst.ValidateItemRef(MireRia.PatternItemReferenceType.Pattern, "Burst"));
			Assert.True(outer.ValidateItemRef(MireRia.PatternItemReferenceType.Pattern, "Burst"));
			Assert.True(burst.ValidateItemRef(MireRia.PatternItemReferenceType.Pulse, "Cosine"));
		}

		[Fact]
		public void IsRefNameValidTellsExistingAndCircularReferences()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator burst = project.RefPatternLibrary["Burst"];

			Assert.True(burst[0].IsRefNameValid);
			// NewItem still creates items with a missing or circular reference. IsRefNameValid
			// then reports them.
			Assert.False(burst.NewItem(MireRia.PatternItemReferenceType.Pulse, "Missing").IsRefNameValid);
			Assert.False(burst.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst").IsRefNameValid);
		}
	}
}
