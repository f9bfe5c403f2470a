// Stand-in for Agilent.SSPGU.Hardware.SignalGenerator of the maker's driver library, which can't be had:
// a simulated vector signal generator that opens no bus. It keeps its settings, the commands it was
// sent and the files downloaded to it, and answers queries from that state. It holds no option at all.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.TMFramework;

namespace Agilent.SSPGU.Hardware
{
	/// <summary>
	/// A simulated signal generator
	/// </summary>
	public class SignalGenerator
	{
		public delegate string ValidateSupportDelegate(SignalGenerator sg);

		private const long StorageBytes = 1L << 30;
		private const int BytesPerSample = 4;
		private const int BytesPerSequenceEntry = 16;

		private readonly string _model;
		private readonly string _firmware;
		private string _resourceName = "";
		private readonly List<string> _sentCommands = new List<string>();
		private readonly Dictionary<string, Tuple<Complex[], byte[]>> _waveformFiles = new Dictionary<string, Tuple<Complex[], byte[]>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string[]> _sequenceFiles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		private SpectrumAnalyzer _calibratedWith = null;

		/// <summary>
		/// A simulated instrument of the given model and firmware
		/// </summary>
		public SignalGenerator(string model, string firmware)
		{
			_model = model;
			_firmware = firmware;
		}

		/// <summary>
		/// Connect to the instrument at a VISA resource name: a simulated E4438C
		/// </summary>
		public static SignalGenerator Connect(string resourceName, ValidateSupportDelegate validate, bool reset)
		{
			SignalGenerator sg = new SignalGenerator("E4438C", "C.05.00");
			sg._resourceName = resourceName;
			if (validate != null)
			{
				string message = validate(sg);
				if (message != null)
					throw new InvalidOperationException(message);
			}
			return sg;
		}

		public string ResourceName
		{
			get { return _resourceName; }
		}

		public string Model
		{
			get { return _model; }
		}

		/// <summary>
		/// Is an ESG vector signal generator
		/// </summary>
		public bool IsEVSGC()
		{
			return IsModel("E4433C") || IsModel("E4438C");
		}

		/// <summary>
		/// Is a PSG vector signal generator
		/// </summary>
		public bool IsPVSGC()
		{
			return IsModel("E8267C") || IsModel("E8267D");
		}

		public bool ArbEnabled { get; set; }
		public bool RFOutputEnabled { get; set; }
		public bool AlcEnabled { get; set; }
		public bool PersistCalibrationData { get; set; }
		public double RFPower { get; set; }
		public double RFFrequency { get; set; }
		public double SampleFrequency { get; set; }
		public double IQAttenuator { get; set; }

		/// <summary>
		/// The commands sent to the instrument, in order
		/// </summary>
		public IList<string> SentCommands
		{
			get { return _sentCommands.AsReadOnly(); }
		}

		/// <summary>
		/// Send a command; a sequence definition is stored as a file in the SEQ folder
		/// </summary>
		public void SendSCPI(string command)
		{
			_sentCommands.Add(command);
			Match m = Regex.Match(command, @"^\s*:?(SOUR(CE)?:)?RAD(IO)?:ARB:SEQ(UENCE)?:SWAV(EFORM)?\s+""([^""]*)""\s*,\s*""[^""]*""(\s*,\s*(\d+\s*,\s*\d+\s*,\s*\d+\s*,\s*\w*))*\s*$", RegexOptions.IgnoreCase);
			if (!m.Success) return;
			string[] entries = new string[m.Groups[8].Captures.Count];
			for (int i = 0; i < entries.Length; i++)
				entries[i] = m.Groups[8].Captures[i].Value;
			_sequenceFiles[m.Groups[6].Value] = entries;
		}

		/// <summary>
		/// Answer a query from the instrument's state
		/// </summary>
		public string Query(string query)
		{
			string q = query.Trim();
			if (string.Compare(q, "*IDN?", true) == 0)
				return "Agilent Technologies," + _model + ",SIMULATED," + _firmware;
			if (Regex.IsMatch(q, @"^:?DIAG(NOSTIC)?:INFO(RMATION)?:OPT(IONS)?\?$", RegexOptions.IgnoreCase))
				return "\"\"";
			Match m = Regex.Match(q, @"^:?MMEM(ORY)?:CAT(ALOG)?\?\s*""(WFM1|SEQ):""$", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				Dictionary<string, long> sizes = new Dictionary<string, long>();
				if (string.Compare(m.Groups[3].Value, "WFM1", true) == 0)
				{
					foreach (KeyValuePair<string, Tuple<Complex[], byte[]>> file in _waveformFiles)
						sizes[file.Key] = file.Value.Item1.Length * BytesPerSample;
				}
				else
				{
					foreach (KeyValuePair<string, string[]> file in _sequenceFiles)
						sizes[file.Key] = file.Value.Length * BytesPerSequenceEntry;
				}
				return Catalog(sizes, m.Groups[3].Value.ToUpperInvariant());
			}
			throw new InvalidOperationException("-113,\"Undefined header\": " + query);
		}

		/// <summary>
		/// Download a segment as a waveform file named after it
		/// </summary>
		public void Download(Segment segment, bool play)
		{
			Complex[] samples = new Complex[segment.Length];
			byte[] markers = new byte[segment.Length];
			for (long i = 0; i < samples.Length; i++)
			{
				samples[i] = segment[i];
				markers[i] = segment.GetMarkerByte(i);
			}
			_waveformFiles[segment.Name] = Tuple.Create(samples, markers);
		}

		public void Calibrate(SpectrumAnalyzer sa)
		{
			_calibratedWith = sa;
		}

		public void CorrectRFFlatness(Segment segment)
		{
			VerifyCalibrated("RF flatness");
		}

		public void CorrectIQImbalance(Segment segment)
		{
			VerifyCalibrated("IQ imbalance");
		}

		private void VerifyCalibrated(string correction)
		{
			if (_calibratedWith == null)
				throw new CorrectionNotAvailableException("No " + correction + " correction: the instrument has not been calibrated");
		}

		private bool IsModel(string model)
		{
			return string.Compare(_model, model, true) == 0;
		}

		private static string Catalog(Dictionary<string, long> files, string type)
		{
			long used = 0;
			StringBuilder list = new StringBuilder();
			foreach (KeyValuePair<string, long> file in files)
			{
				used += file.Value;
				list.Append(",\"" + file.Key + "," + type + "," + file.Value.ToString(CultureInfo.InvariantCulture) + "\"");
			}
			return used.ToString(CultureInfo.InvariantCulture) + "," + (StorageBytes - used).ToString(CultureInfo.InvariantCulture) + list.ToString();
		}
	}
}
