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

			Assert.Equal(60e-6, burst.EstWidth_Second, 15);
			Assert.Equal(30e-6, burst[0].DurationSec, 15);
			Assert.Equal(30e-6, burst.GetPosition_Sec(burst[1]), 15);
			Assert.Equal(40e-6, burst.GetPosition_Sec(burst[2]), 15);
			Assert.Equal(1, off.NRepeat);
			Assert.Equal(4e-6, off.PRISecond, 15);
			Assert.Equal(200e-6, nested.DurationSec, 15);
			Assert.Equal(204e-6, train.EstWidth_Second, 15);
			Assert.Equal(4e-6, train.GetPosition_Sec(nested), 15);
			Assert.Equal(60e-6, nested.EstObjectFullWidthSec, 15);
		}

		[Fact]
		public void OffTimeItemsRefuseThePulseSettings()
		{
			PatternItemGenerator off = Burst.NewProject().RefPatternLibrary["Burst"][2];

			Assert.Throws<System.InvalidOperationException>(() => off.PRISecond = 1e-6);
			Assert.Throws<System.InvalidOperationException>(() => off.NRepeat = 2);
			Assert.Throws<System.InvalidOperationException>(() => off.Parent[0].DurationSec = 1e-6);
		}

		[Fact]
		public void ExpandItemReplacesRepeatsByItems()
		{
			PatternGenerator burst = Burst.NewProject().RefPatternLibrary["Burst"];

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
		public void NewItemNeedsAPulseInTheLibrary()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			project.New("empty");
			PatternGenerator pattern = project.RefPatternLibrary.NewPatternGenerator();

			Assert.Throws<InvalidOperationException>(() => pattern.NewItem());
		}

		[Fact]
		public void CircularNestingIsRefused()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator outer = project.RefPatternLibrary.NewPatternGenerator("Outer");
			outer.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			PatternGenerator burst = project.RefPatternLibrary["Burst"];

			Assert.False(burst.ValidateItemRef(MireRia.PatternItemReferenceType.Pattern, "Outer"));
			Assert.True(outer.ValidateItemRef(MireRia.PatternItemReferenceType.Pattern, "Burst"));
			Assert.True(burst.ValidateItemRef(MireRia.PatternItemReferenceType.Pulse, "Cosine"));
		}

		[Fact]
		public void IsRefNameValidTellsExistingAndCircularReferences()
		{
			PulseBuildingProject project = Burst.NewProject();
			PatternGenerator burst = project.RefPatternLibrary["Burst"];

			Assert.True(burst[0].IsRefNameValid);
			Assert.False(burst.NewItem(MireRia.PatternItemReferenceType.Pulse, "Missing").IsRefNameValid);
			Assert.False(burst.NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst").IsRefNameValid);
		}
	}
}
