using System;
using System.Collections.Generic;
using Agilent.SSPGU.Hardware;
using Agilent.TMFramework;
using SolleTix.Engine;

// The engine keeps hardware limits, compression settings and the noise seed in static fields.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SolleTix.Engine.Tests
{
	/// <summary>
	/// The project that the tests start from, and the signal that a sequence plays
	/// </summary>
	static class Burst
	{
		/// <summary>
		/// Pulses "Trapezoid" (default shape) and "Cosine" (raised cosine, AM step); pattern "Burst":
		/// 3 x Trapezoid every 10 us, 2 x Cosine every 5 us, 20 us off: 60 us in all
		/// </summary>
		public static PulseBuildingProject NewProject()
		{
			PulseBuildingProject project = new PulseBuildingProject();
			project.New("burst");
			project.RefPulseLibrary.AddNewPulseGeneratorElement("Trapezoid");
			PulseGenerator cosine = project.RefPulseLibrary.AddNewPulseGeneratorElement("Cosine").RefPulseGenerator;
			cosine.ShapeGenerator = new EnvelopeGenerator_RaisedCosine();
			cosine.Modulation = new IQModulator_AM_Step(new double[] { 1.0, 0.5 }, new double[] { 0.5e-6, 0.5e-6 }, IQModulator_AM.ScaleType.Linear);

			PatternGenerator pattern = project.RefPatternLibrary.NewPatternGenerator("Burst");
			PatternItemGenerator item = pattern.NewItem(MireRia.PatternItemReferenceType.Pulse, "Trapezoid");
			item.PRISecond = 10e-6;
			item.NRepeat = 3;
			item = pattern.NewItem(MireRia.PatternItemReferenceType.Pulse, "Cosine");
			item.PRISecond = 5e-6;
			item.NRepeat = 2;
			// An off item takes a duration instead of a PRI and a repeat count. The pattern is 3 x
			// 10 + 2 x 5 + 20 = 60 us.
			pattern.NewItem(MireRia.PatternItemReferenceType.Off, "").DurationSec = 20e-6;
			return project;
		}

		/// <summary>
		/// The sequence entries (start, length, repeats) of a sequence SCPI command
		/// </summary>
		public static List<long[]> Entries(string scpi)
		{
			// The entries follow the closing quote of the waveform name and a comma, so +2 skips
			// both. long.Parse accepts the spaces around each number.
			string[] fields = scpi.Substring(scpi.LastIndexOf('"') + 2).Split(',');
			List<long[]> entries = new List<long[]>();
			// Each entry has four fields; the fourth is dropped, and an incomplete trailing group
			// is ignored.
			for (int i = 0; i + 3 < fields.Length; i += 4)
				entries.Add(new long[] { long.Parse(fields[i]), long.Parse(fields[i + 1]), long.Parse(fields[i + 2]) });
			return entries;
		}

		/// <summary>
		/// The samples and marker bytes that the instrument plays for a waveform and its sequence
		/// </summary>
		public static void Play(Segment segment, string scpi, out Complex[] samples, out byte[] markers)
		{
			List<Complex> s = new List<Complex>();
			List<byte> m = new List<byte>();
			// A repeat count of zero plays nothing for that entry.
			foreach (long[] entry in Entries(scpi))
				for (long r = 0; r < entry[2]; r++)
					for (long k = entry[0]; k < entry[0] + entry[1]; k++)
					{
						s.Add(segment[k]);
						m.Add(segment.GetMarkerByte(k));
					}
			samples = s.ToArray();
			markers = m.ToArray();
		}

		public static double Magnitude(Complex c)
		{
			// Tests compare this with exactly zero to tell off samples from pulse samples.
			return Math.Sqrt(c.Real * c.Real + c.Imaginary * c.Imaginary);
		}
	}
}
