/*
 * Round-trips a project from Burst.NewProject through SaveAs and Load, and checks the dirty flag,
 * refusal of files that are not projects, Close, and the range of the event delay. Each test gets
 * its own temporary file from the field initializer, and Dispose removes it afterwards. Some
 * expected values are not set in this file and come from what Burst.NewProject builds, such as the
 * Burst pattern's item count and the values of its items 1 and 2.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class ProjectFileTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance of the class for each test, so the Guid gives every test
		/// its own file and no test can read another test's save.
		/// </summary>
		readonly string _file = Path.Combine(Path.GetTempPath(), "pbtest-" + Guid.NewGuid().ToString("N") + ".pbp");

		public void Dispose()
		{
			// File.Delete does not throw when the file is missing, so tests that never write the
			// file still dispose without error.
			File.Delete(_file);
		}

		[Fact]
		public void LoadGivesBackWhatSaveAsWrote()
		{
			PulseBuildingProject project = Burst.NewProject();
			PulseGenerator chirp = project.RefPulseLibrary.AddNewPulseGeneratorElement("Chirp").RefPulseGenerator;
			chirp.ShapeGenerator.Template.RiseTimeSec = 50e-9;
			chirp.Modulation = new IQModulator_FM_Chirp(10e6, MireRia.FMChirpDeviationType.Descending);
			PatternGenerator burst = project.RefPatternLibrary["Burst"];
			burst[1].PhaseOffsetRad = 0.5;
			burst.NewItem(MireRia.PatternItemReferenceType.Pulse, "Chirp");
			PatternItemGenerator nested = project.RefPatternLibrary.NewPatternGenerator("Train").NewItem(MireRia.PatternItemReferenceType.Pattern, "Burst");
			nested.PRISecond = 100e-6;
			nested.NRepeat = 4;
			burst.SigProps.FrequencyHz = 5e9;
			burst.SigProps.AmplitudeDBm = -10;
			burst.SigProps.SamplingRateHz = 50e6;

			project.SaveAs(_file);
			PulseBuildingProject loaded = new PulseBuildingProject();
			loaded.Load(_file);

			// Load is expected to take over the file name and leave the project not dirty, the
			// same state a save leaves.
			Assert.Equal(_file, loaded.ProjectFileName);
			Assert.False(loaded.IsDirty);
			PulseGeneratorLibrary pulses = loaded.RefPulseLibrary;
			// Three pulses: the two the project started with, plus Chirp.
			Assert.Equal(3, pulses.Count);
			Assert.IsType<EnvelopeGenerator_RaisedCosine>(pulses["Cosine"].RefPulseGenerator.ShapeGenerator);
			Assert.True(project.RefPulseLibrary["Cosine"].RefPulseGenerator.Modulation.IsEqualTo(pulses["Cosine"].RefPulseGenerator.Modulation));
			// The rise time written through Template is read back as From0To100, so the test
			// expects both to hold the same 50 ns.
			Assert.Equal(50e-9, pulses["Chirp"].RefPulseGenerator.ShapeGenerator.From0To100);
			IQModulator_FM_Chirp loadedChirp = (IQModulator_FM_Chirp)pulses["Chirp"].RefPulseGenerator.Modulation;
			Assert.Equal(10e6, loadedChirp.DeviationHz);
			Assert.Equal(MireRia.FMChirpDeviationType.Descending, loadedChirp.Direction);

			PatternGenerator loadedBurst = loaded.RefPatternLibrary["Burst"];
			// Four items: the pattern's three original items plus the Chirp item added before
			// saving.
			Assert.Equal(4, loadedBurst.ItemCount);
			Assert.Equal(5e-6, loadedBurst[1].PRISecond);
			Assert.Equal(2, loadedBurst[1].NRepeat);
			Assert.Equal(0.5, loadedBurst[1].PhaseOffsetRad);
			Assert.Equal(MireRia.PatternItemReferenceType.Off, loadedBurst[2].RefType);
			Assert.Equal(20e-6, loadedBurst[2].DurationSec);
			Assert.Equal(4, loaded.RefPatternLibrary["Train"][0].NRepeat);
			Assert.Equal(5e9, loadedBurst.SigProps.FrequencyHz);
			Assert.Equal(-10, loadedBurst.SigProps.AmplitudeDBm);
			Assert.Equal(50e6, loadedBurst.SigProps.SamplingRateHz);
			// Train refers to Burst by name, so a successful verify shows that the reference still
			// resolves in the loaded library.
			Assert.True(loaded.GetVerifySignalResult("Train").IsSucceed);
		}

		[Fact]
		public void AnEditMakesTheProjectDirtyAndSaveCleansIt()
		{
			PulseBuildingProject project = Burst.NewProject();
			project.SaveAs(_file);
			Assert.False(project.IsDirty);

			// An edit made deep inside the pulse, on its shape template, is expected to reach the
			// project's dirty flag.
			project.RefPulseLibrary["Trapezoid"].RefPulseGenerator.ShapeGenerator.Template.FallTimeSec = 40e-9;
			Assert.True(project.IsDirty);

			project.Save();
			Assert.False(project.IsDirty);

			IQModulator_FM_Step steps = new IQModulator_FM_Step(new double[] { 1e6 }, new double[] { 1e-6 });
			project.RefPulseLibrary["Cosine"].RefPulseGenerator.Modulation = steps;
			project.Save();
			// Only the modulator object is changed here, after it was assigned and saved, and not
			// the Modulation property itself; the project must still become dirty.
			steps.SetFMStep(new double[] { 2e6 }, new double[] { 1e-6 });
			Assert.True(project.IsDirty);
		}

		[Fact]
		public void LoadRefusesAFileThatIsNotAProject()
		{
			File.WriteAllText(_file, "not a pulse building project");

			// Plain text is expected to surface as this engine exception rather than as a raw
			// serialization error.
			Assert.Throws<IncompatibleFileVersoinException>(() => new PulseBuildingProject().Load(_file));

			// a saved object of a type that is not the engine's is not made
			using (Stream stream = File.Create(_file))
#pragma warning disable SYSLIB0011
				new BinaryFormatter().Serialize(stream, new ArrayList { "not a pulse building project" });
#pragma warning restore SYSLIB0011
			Assert.Throws<IncompatibleFileVersoinException>(() => new PulseBuildingProject().Load(_file));
		}

		[Fact]
		public void CloseLeavesNoLibraryAndNothingDirty()
		{
			PulseBuildingProject project = Burst.NewProject();
			// A project straight from Burst.NewProject is dirty before any save.
			Assert.True(project.IsDirty);

			project.Close();

			Assert.Null(project.RefPatternLibrary);
			Assert.Null(project.RefPulseLibrary);
			Assert.False(project.IsDirty);
			Assert.False(new PulseBuildingProject().IsDirty);
		}

		[Fact]
		public void EventDelayOutsideFiftyNanosecondsIsRefused()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			project.EventDelaySec = -50e-9;

			// The limit is inclusive: -50 ns was accepted above, while 51 ns either way is refused
			// and leaves the value unchanged.
			Assert.Throws<InvalidParameterException>(() => project.EventDelaySec = 51e-9);
			Assert.Throws<InvalidParameterException>(() => project.EventDelaySec = -51e-9);
			Assert.Equal(-50e-9, project.EventDelaySec);
		}
	}
}
