// The engine's example: a pulse library, a pattern, its verification and signal, a project file,
// and a download to the simulated signal generator of stubs/, which refuses it: it holds no licence.
using System;
using System.IO;
using Agilent.SSPGU.Hardware;
using SolleTix.Engine;
using SolleTix.Engine.Exceptions;

namespace SolleTix.Example
{
	class Program
	{
		static void Main()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			// Creates a new project under the temp directory; the project file saved below is
			// deleted at the end.
			project.New(Path.Combine(Path.GetTempPath(), "example"));

			project.RefPulseLibrary.AddNewPulseGeneratorElement("Trapezoid");
			PulseGenerator cosine = project.RefPulseLibrary.AddNewPulseGeneratorElement("Cosine").RefPulseGenerator;
			cosine.ShapeGenerator = new EnvelopeGenerator_RaisedCosine();
			// Amplitude steps of 1.0 then 0.5 on a linear scale, each lasting 0.5e-6 seconds.
			cosine.Modulation = new IQModulator_AM_Step(new double[] { 1.0, 0.5 }, new double[] { 0.5e-6, 0.5e-6 }, IQModulator_AM.ScaleType.Linear);

			PatternGenerator pattern = project.RefPatternLibrary.NewPatternGenerator("Burst");
			PatternItemGenerator item = pattern.NewItem(MireRia.PatternItemReferenceType.Pulse, "Trapezoid");
			item.PRISecond = 10e-6;
			item.NRepeat = 3;
			item = pattern.NewItem(MireRia.PatternItemReferenceType.Pulse, "Cosine");
			item.PRISecond = 5e-6;
			item.NRepeat = 2;
			// An Off item takes no reference name; it adds 20e-6 seconds of off time after the
			// pulses.
			pattern.NewItem(MireRia.PatternItemReferenceType.Off, "").DurationSec = 20e-6;

			Print("Verify", project.GetVerifySignalResult("Burst"));

			Segment segment;
			string scpi;
			bool allNarrowPulses;
			// This overload also returns the rendered segment and the SCPI sequence text.
			project.GetVerifySignalResult("Burst", out segment, out scpi, out allNarrowPulses);
			Console.WriteLine("Signal: " + segment.Length + " samples");
			Console.WriteLine("Sequence: " + scpi);

			project.SaveAs(project.ProjectFileName);
			PulseBuildingProject loaded = new PulseBuildingProject();
			loaded.Load(project.ProjectFileName);
			Console.WriteLine("Loaded " + loaded.ProjectFileName);
			Print("Verify loaded", loaded.GetVerifySignalResult("Burst"));

			try
			{
				// The stub generator holds no licence, so this is expected to end in the catch
				// below.
				loaded.DownloadAndPlay("Burst", true);
			}
			catch (PulseBuildingException exp)
			{
				Console.WriteLine("Download refused: " + exp.ExceptionType + ": " + exp.Message);
			}
			File.Delete(project.ProjectFileName);
		}

		static void Print(string title, VerifyResultCollection result)
		{
			foreach (string message in result.Descriptions)
				Console.WriteLine(title + ": " + message);
		}
	}
}
