/*
 * Works against the simulated signal generator. It checks that a new project connects to the
 * default generator and tells supported from unsupported models. It checks that downloads are
 * refused for old firmware and for the missing licence without sending a command. It checks that
 * Play sends the pattern's settings, with numbers formatted the same under any culture. PutFiles
 * places a built waveform and sequence on the instrument directly, as a download would have.
 */
using System.Globalization;
using Agilent.SSPGU.Hardware;
using SolleTix.Engine.Exceptions;
using Xunit;

namespace SolleTix.Engine.Tests
{
	public class InstrumentTests
	{
		[Fact]
		public void TheDefaultSignalGeneratorConnectsAndOnlySupportedModelsPass()
		{
			// The constructor alone connects project.SG.
			PulseBuildingProject project = new PulseBuildingProject();

			Assert.Equal("E4438C", project.SG.Model);
			Assert.Equal(project.DefaultSG, project.SG.ResourceName);
			// Null means supported. A message is the reason for refusal.
			Assert.Null(project.IsModelSupported(new SignalGenerator("E8267D", "C.05.00")));
			Assert.Equal("Not a recognized Signal Generator", project.IsModelSupported(new SignalGenerator("N5182A", "A.01.00")));
		}

		[Fact]
		public void DownloadNeedsCurrentFirmwareAndTheLicence()
		{
			PulseBuildingProject project = Burst.NewProject();
			// "C.03.50" is older within the C firmware, and "B.05.00" has an earlier letter. Both
			// are refused.
			project.SG = new SignalGenerator("E4438C", "C.03.50");
			Assert.Throws<FWNotSupportedException>(() => project.DownloadPattern("Burst", true));
			project.SG = new SignalGenerator("E4438C", "B.05.00");
			Assert.Throws<FWNotSupportedException>(() => project.DownloadPattern("Burst", true));

			project.SG = new SignalGenerator("E4438C", "C.05.00");
			// With current firmware the check moves on to the licence, which the simulator's empty
			// option list can't meet.
			NoLicenseException refused = Assert.Throws<NoLicenseException>(() => project.DownloadPattern("Burst", false));
			Assert.Equal(StringResource.AppNeedOption + " 420", refused.Message);
			Assert.Throws<NoLicenseException>(() => project.DownloadAndPlay("Burst", true));
			Assert.Throws<NoLicenseException>(() => project.Play("Burst", true));
			// Every refusal happens before any command reaches the instrument.
			Assert.Empty(project.SG.SentCommands);
		}

		[Fact]
		public void PlayRunsTheFilesOnTheInstrumentWithThePatternsSettings()
		{
			PulseBuildingProject project = Burst.NewProject();
			SignalProperties properties = project.RefPatternLibrary["Burst"].SigProps;
			properties.FrequencyHz = 2.5e9;
			properties.AmplitudeDBm = -12;
			SignalGenerator sg = project.SG;
			// Nothing has been downloaded yet, so the files Play looks for are not on the
			// instrument.
			Assert.Throws<ProjectException_InvalidFile>(() => project.Play("Burst", false));

			PutFiles(project, sg);
			project.Play("Burst", false);

			Assert.Contains(":source:rad:arb:wav \"seq:Burst\"", sg.SentCommands);
			Assert.Contains("RAD:ARB:MARK:POL POS", sg.SentCommands);
			Assert.Contains("RAD:ARB:MDES:PULS M4", sg.SentCommands);
			// Modulation is switched on as the last step.
			Assert.Equal(":OUTPut:MODulation ON", sg.SentCommands[sg.SentCommands.Count - 1]);
			Assert.Equal(2.5e9, sg.RFFrequency);
			Assert.Equal(-12, sg.RFPower);
			Assert.Equal(100e6, sg.SampleFrequency);
			Assert.True(sg.ArbEnabled);
			Assert.True(sg.RFOutputEnabled);

			project.StopPlay();
			Assert.False(sg.ArbEnabled);
		}

		[Fact]
		public void PlaySendsNumbersWithAPointWhateverTheCulture()
		{
			PulseBuildingProject project = Burst.NewProject();
			SignalProperties properties = project.RefPatternLibrary["Burst"].SigProps;
			properties.AttenuatorHold = true;
			properties.ALCLeveldBm = -2.5;
			// A PSG model, so the ALC level is sent.
			SignalGenerator psg = project.SG = new SignalGenerator("E8267D", "C.05.00");
			PutFiles(project, psg);
			CultureInfo culture = CultureInfo.CurrentCulture;
			// German formats -2.5 as "-2,5". The finally block restores the culture so later tests
			// run under the one they expect.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				project.Play("Burst", false);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			Assert.Contains("POW:ALC:LEV -2.5dB", psg.SentCommands);
		}

		/// <summary>
		/// Puts the waveform and sequence of "Burst" on the instrument, as an earlier download did
		/// </summary>
		static void PutFiles(PulseBuildingProject project, SignalGenerator sg)
		{
			Segment segment;
			string scpi;
			bool narrow;
			project.GetVerifySignalResult("Burst", out segment, out scpi, out narrow);
			sg.Download(segment, false);
			// The simulator stores this sequence command as a file in its SEQ folder.
			sg.SendSCPI(scpi);
		}
	}
}
