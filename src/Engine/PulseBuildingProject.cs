/*
 * Manages one pulse-building project: it keeps a pattern library, saves and loads it with
 * BinaryFormatter under the project extension, and connects to a signal generator and a spectrum
 * analyzer on first use. It turns a named pattern into a waveform segment plus sequence SCPI, then
 * optionally calibrates and corrects, downloads and plays it. New or Load must supply a library
 * first, because the verify, download and play paths throw when it is null. DownloadPattern calls
 * the four-out GetVerifySignalResult, which calls CreateSignal. DownloadAndPlay and Play then push
 * calibration, marker, pulse-modulation and ALC/ARB settings. Every verify path first copies the
 * event delay into the static HWLimit.UserDefinedDelay, which the verification and compression
 * code reads.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Collections;
using System.Globalization;
using SolleTix.Engine.Exceptions;
using Agilent.SSPGU.Hardware;

namespace SolleTix.Engine
{
	/// <summary>
	/// PulseBuildingProject class
	/// </summary>
	public class PulseBuildingProject: PBPersist
	{
		#region Contructors

		/// <summary>
		/// Constructor
		/// </summary>
		public PulseBuildingProject():base()
		{
			// AppInfo holds the application ID, the minimum firmware text and the accepted
			// instrument models; IsModelSupported, HasOption and VerifyFWVersion all read it.
			_appinfo = new AppInfo();
			_appinfo.AppID = 2840;
			_appinfo.MinimumFirmwareVersion = "C.03.05";
			_appinfo.AddSupportedInstModel("E4433C");
			_appinfo.AddSupportedInstModel("E4438C");
			_appinfo.AddSupportedInstModel("E8267C");
			_appinfo.AddSupportedInstModel("E8267D");

			// The library stays null until New or Load runs; Close sets it back to null, and the
			// verify and download paths throw in that state.
			_refPatternLibrary = null;
		}

		#endregion

		/// <summary>
		/// The file name of this project
		/// </summary>
		public string ProjectFileName
		{
			get {return _fileName;}
		}

		#region Public Methods
		/// <summary>
		/// Create a new project file, and assign a meaningfull file name
		/// without ext will do
		/// </summary>
		public void New(string fileName)
		{
			// This local shadows the field of the same name, so the field is only updated through
			// this._fileName below.
			string _fileName = AppendExt(fileName);
			_refPatternLibrary = new PatternLibrary();
			this._fileName = _fileName;
			// A fresh empty library starts clean, so a new project is not reported as unsaved.
			this.CleanDirt();
		}

		/// <summary>
		/// Save the current file
		/// </summary>
		public void Save()
		{
			// AppendExt returns the stored name unchanged because it already ends in the project
			// extension, so the file is rewritten in place.
			this.SaveAs(this.ProjectFileName);
			this.CleanDirt();
		}

		/// <summary>
		/// Save to a file, file name is used to serialize the library
		/// </summary>
		public void SaveAs(string fileName)
		{
			string _fileName = AppendExt(fileName);

			// With no library the call returns without writing and keeps the old file name.
			if (_refPatternLibrary==null) return;
			// FileMode.Create truncates any existing file of that name before writing.
			Stream _file = File.Open(_fileName,FileMode.Create);
			try
			{
				BinaryFormatter _formatter= new BinaryFormatter();
				// Only the pattern library object graph is written; instrument names, correction
				// flags and the event delay are not stored in the file.
				_formatter.Serialize(_file,_refPatternLibrary);
			}
			finally
			{
				_file.Close();
			}

			// The stored name changes only after the write succeeds, so a failed save keeps the
			// previous name.
			this._fileName = _fileName;
			this.CleanDirt();
		}

		/// <summary>
		/// Overload the open file method and initialize the library
		/// </summary>
		/// <param name="fileName"></param>
		public void Load(string fileName)
		{
			Stream _file =null;
			string _fileName="";
			try
			{
				_fileName= AppendExt(fileName);
				_file = File.Open(_fileName,FileMode.Open,FileAccess.Read);
				BinaryFormatter _formatter= new BinaryFormatter();
				// The binder resolves each recorded type name inside this assembly and ignores the
				// recorded assembly name.
				_formatter.Binder = new ProjectPersistBinder();
				// The field is assigned only after Deserialize returns, so a failed load leaves
				// the previously open library in place.
				_refPatternLibrary=(PatternLibrary)_formatter.Deserialize(_file);
				_file.Close();

				this._fileName = _fileName;
				CleanDirt();
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
				// Any serialization failure is reported as an incompatible file version under the
				// extended file name.
				throw new Exceptions.IncompatibleFileVersoinException(_fileName);
			}
			catch (System.Reflection.TargetInvocationException exp)
			{
				// Errors thrown inside deserialization constructors can arrive wrapped in
				// TargetInvocationException; a wrapped serialization error gets the same mapping
				// as a direct one.
				if (exp.InnerException is System.Runtime.Serialization.SerializationException)
				{
					throw new Exceptions.IncompatibleFileVersoinException(_fileName);
				}
				else
				{
					// Other wrapped failures propagate; errors such as a missing file are not
					// caught here at all.
					throw exp;
				}
			}
			finally
			{
				// This closes the stream when opening or deserializing failed; on success the
				// stream is already closed, and closing a stream again does no harm.
				if ( _file != null )
					_file.Close();
			}
		}

		/// <summary>
		/// Close
		/// </summary>
		public void Close()
		{
			// Only the library is dropped; the instrument connections and address settings stay as
			// they are.
			_refPatternLibrary = null;
			CleanDirt();
		}

		#endregion

		#region Properties
		/// <summary>
		/// Get the library
		/// </summary>
		public PatternLibrary RefPatternLibrary
		{
			get {return _refPatternLibrary;}
		}
		private PatternLibrary _refPatternLibrary;

		/// <summary>
		/// get pulse generator lib
		/// </summary>
		public PulseGeneratorLibrary RefPulseLibrary
		{
			get 
			{
				// Returns null when no project is open, rather than throwing.
				if (_refPatternLibrary==null) return null;
				return _refPatternLibrary.RefPulseLibrary;
			}
		}

		public SignalGenerator SG
		{
			get
			{
				// The connection is made once with DefaultSG and cached; changing DefaultSG
				// afterwards has no effect until SG is set to null.
				if (_sg==null) 
				{
					try
					{
						// IsModelSupported is passed as the validation callback, so a generator
						// whose model AppInfo does not list is refused.
						_sg = Agilent.SSPGU.Hardware.SignalGenerator.Connect(_defaultSG, new Agilent.SSPGU.Hardware.SignalGenerator.ValidateSupportDelegate(IsModelSupported), false);
					}
					catch(Exception exp)
					{
						// Any failure during connection is rethrown as ProjectException_InvalidSG
						// and keeps the original message.
						throw new ProjectException_InvalidSG(exp.Message);
					}
					
					if (_sg==null) 
					{
						throw new ProjectException_InvalidSG();
					}
				}
				return _sg;
			}
			set
			{
				_sg=value;
			}
		}
		private SignalGenerator _sg=null;

		public SpectrumAnalyzer SA
		{
			get
			{
				if (_sa==null)
				{
					try
					{
						// The analyzer is connected without a model check and cached like the
						// generator.
						_sa =  Agilent.SSPGU.Hardware.SpectrumAnalyzer.Connect(_defaultSA, null, false);
					}
					catch (Exception exp)
					{
						throw new ProjectException_InvalidSA(exp.Message);
					}

					if (_sa==null) 
					{
						throw new ProjectException_InvalidSA("");
					}
				}
				return _sa;
			}
			set
			{
				_sa = value;
			}
		}
		private SpectrumAnalyzer _sa=null;
		#endregion
	
		#region Properties
		private AppInfo _appinfo=null;

		/// <summary>
		/// Both addresses start from AppInfo defaults and are read only when the instrument is
		/// first connected.
		/// </summary>
		private string _defaultSA=AppInfo.DefaultSA;
		/// <summary>
		/// The VISA name for Spectrum Analyzer
		/// </summary>
		public string DefaultSA
		{
			set{_defaultSA=value;}
			get{return _defaultSA;}
		}

		private string _defaultSG=AppInfo.DefaultSG;
		/// <summary>
		/// The VISA name for Signal Generator
		/// </summary>
		public string DefaultSG
		{
			set{_defaultSG=value;}
			get{return _defaultSG;}
		}

		#endregion

		#region Private Members
		private const string _extPulseProject = "pbp";

		/// <summary>
		/// A project that was never named, saved or loaded reports "untitled.pbp".
		/// </summary>
		private string _fileName = "untitled." + _extPulseProject;

		/// <summary>
		/// All correction and calibration flags start enabled.
		/// </summary>
		private bool _iqCorrection = true;
		private bool _rfFlat = true;
		private bool _autoCal = true;
		private bool _persistCal = true;

		private double _eventDelay_Sec = 0; 
		#endregion

		/// <summary>
		/// The callback accepts a model by returning null and rejects it by returning the message
		/// text.
		/// </summary>
		public string IsModelSupported(Agilent.SSPGU.Hardware.SignalGenerator sg)
		{
			string model = sg.Model; 
			if (!_appinfo.IsSupported(model))
			{
				return "Not a recognized Signal Generator";
			}
			return null;
		}

		public bool EnableRFFlatCorrection
		{
			set
			{
				_rfFlat=value;
				// Enabling a correction forces AutoCal on; disabling one leaves AutoCal unchanged.
				if (value==true) _autoCal=true;
			}
			get{return _rfFlat;}
		}
		public bool EnableIQImbalanceCorrection
		{
			set
			{
				_iqCorrection=value;
				if (value==true) _autoCal=true;
			}
			get{return _iqCorrection;}
		}
		public bool AutoCal
		{
			get {return _autoCal;}
			set {_autoCal=value;}
		}
		public bool PersistCal
		{
			set {_persistCal=value;}
			get {return _persistCal;}
		}

		/// <summary>
		/// User defined event delay
		/// </summary>
		public double EventDelaySec
		{
			get{return _eventDelay_Sec;}
			set 
			{
				// Both bounds are inclusive; a value outside them throws and leaves the previous
				// delay in place.
				if( value > HWLimit.UserDefinedDelay_Max || value < HWLimit.UserDefinedDelay_Min )
					throw new Exceptions.InvalidParameterException( StringResource.GetUserDefinedDelayOutofRangeStr(HWLimit.UserDefinedDelay_Min, HWLimit.UserDefinedDelay_Max) );
				
				_eventDelay_Sec = value;
			}
		}


		/// <summary>
		/// Verifies the pattern and, if that passes, builds the actual segment and sequence SCPI,
		/// so callers get a signal that is ready to download.
		/// </summary>
		public VerifyResultCollection GetVerifySignalResult(string patternName, out Segment segment, out string SCPI, out bool allNarrowPulses)
		{
			// HWLimit.UserDefinedDelay is static shared state, so it is refreshed from this
			// project before each verification.
			HWLimit.UserDefinedDelay = _eventDelay_Sec;
			segment=null;
			SCPI=null;
			if (_refPatternLibrary==null)
			{
				throw new VerificationException(StringResource.InvalidPatternLibrary);
			}
			
			PatternGenerator _pattern = _refPatternLibrary[patternName];
			if (_pattern==null)
			{
				throw new VerificationException(StringResource.GetNoPatternStr(patternName));
			}

			VerifyResultCollection _result = new VerifyResultCollection();
			// VerifySignal adds one item per problem it finds into _result.
			_pattern.VerifySignal( _result, _pattern.SigProps );
			allNarrowPulses = false;

			// When verification fails, segment and SCPI stay null and allNarrowPulses stays false.
			if( !_result.IsSucceed )
				return _result;
	
	
			allNarrowPulses = false;
			try
			{
				// A failure while building the signal becomes a result item rather than an
				// exception, so callers must check IsSucceed.
				segment = CreateSignal(patternName, out SCPI, out allNarrowPulses);
				
			}
			catch( Exception exp )
			{
				_result.Add( new VerifyResultItem_Pattern(_pattern, exp.Message) );
			}
			return _result;
		}

		/// <summary>
		/// NOTE, This method will be called from other functions like play, so
		/// I give both ways for the input
		/// </summary>
		/// <param name="patternName"></param>
		/// <returns></returns>
		public VerifyResultCollection GetVerifySignalResult(string patternName )
		{
			// This overload checks whether the pattern compresses within the limits without
			// building a waveform, and it reports the resulting sizes.
			HWLimit.UserDefinedDelay = _eventDelay_Sec;
			if (_refPatternLibrary==null)
			{
				throw new VerificationException(StringResource.InvalidPatternLibrary);
			}
			
			PatternGenerator _pattern = _refPatternLibrary[patternName];
			if (_pattern==null)
			{
				throw new VerificationException(StringResource.GetNoPatternStr(patternName));
			}

			VerifyResultCollection _result = new VerifyResultCollection();
			_pattern.VerifySignal( _result, _pattern.SigProps );

			if( !_result.IsSucceed )
				return _result;

			long nSize =0;
			int nExtended = 0;
			try
			{
				// This uses the _sg field directly instead of SG, so no connection attempt is
				// made, and the compressor gets null when no generator is connected yet.
				Compressor _compressor = new Compressor(_pattern.SigProps, _sg); 
				Pattern _in_p = _pattern.CreatePattern();
				_compressor.Validate(_in_p, out nSize, out nExtended);
			}
			catch( Exception exp )
			{
				_result.Add( new VerifyResultItem_Pattern(_pattern, exp.Message) );
			}

			// A success item carrying the size and extended counts is added only when no other
			// item was recorded.
			if( _result.Count < 1)
				_result.Add( new VerifyResultItem_Succeed(patternName, null, nSize, nExtended) );
			return _result;
		}

		public VerifyResultCollection DownloadPattern(string patternName ,bool skipCorrection)
		{
			// The firmware check runs first and triggers the lazy generator connection, so a
			// missing instrument fails before the licence query.
			this.VerifyFWVersion();

			HWLimit.UserDefinedDelay = _eventDelay_Sec;
			// The licence check looks for the application ID among the generator's numeric
			// options.
			if(!this.HasOption(_appinfo.AppID) )
			{
				throw new Exceptions.NoLicenseException(_appinfo.AppID.ToString()) ;
			}

			Segment _segment;
			VerifyResultCollection _result = new VerifyResultCollection();
			try
			{
	
				string seqSCPI;
				bool allNarrowPulses = false;
				_result = GetVerifySignalResult(patternName, out _segment, out seqSCPI, out allNarrowPulses);
	
				// On a verification failure an extra incomplete-download item is added and nothing
				// is sent to the instrument.
				if(_result.IsSucceed==false)
				{
					_result.Add( new VerifyResultItem(null, StringResource.IncompleteDownload ) );
					return _result;
				}
				

				if (skipCorrection==false) 
				{
					// Calibration runs only when AutoCal is on and at least one correction is
					// enabled; reading SA here connects the analyzer, which throws if it cannot be
					// reached.
					if( this._autoCal == true && (_iqCorrection || _rfFlat) )
					{
						SignalProperties _prop = this._refPatternLibrary[patternName].SigProps;
						// This pushes the pattern's power, frequency and sample rate to the
						// generator before Calibrate runs, so the calibration sees those settings.
						this.SetCalPropertiesToSG(_prop);
						this.SG.PersistCalibrationData=this.PersistCal;
						this.SG.Calibrate(this.SA);
					}
				
					// Flatness correction is applied before IQ imbalance correction, and both run
					// whether or not AutoCal is on.
					if (_rfFlat) this.SG.CorrectRFFlatness(_segment);
					if (_iqCorrection) this.SG.CorrectIQImbalance(_segment);
				}

				// ARB playback is switched off before the new waveform is downloaded.
				SG.ArbEnabled = false;
				_segment.Scale(1.0);


				_segment.Option = _appinfo.AppID-399;
				SG.Download(_segment,false);
			
				// The sequence SCPI refers to the waveform by the pattern name given to it in
				// CreateSignal, so it is sent after the waveform download.
				SG.SendSCPI(seqSCPI);

				_result.Add( new DownloadComplete( patternName , null ) );

				//save the duty cycle state
				RefPatternLibrary[patternName].SigProps.AllNarrowPulses = allNarrowPulses;
			}
			catch (Exception exp)
			{
				// Failures become result items, except CorrectionNotAvailableException, which is
				// rethrown after its item has been added.
				_result.Add( new VerifyResultItem(null, exp.Message) );
				if(exp is Agilent.SSPGU.Hardware.CorrectionNotAvailableException)
				{
					throw exp;
				}
			}
			finally
			{
				// The finally block also runs on the early return and on the rethrow, dropping the
				// segment reference and forcing a collection.
				_segment = null;
				System.GC.Collect();
			}
			_segment = null;
			System.GC.Collect();
			return _result;
		}

		#region APIs

		public VerifyResultCollection DownloadAndPlay(string patternName, bool skipCorrection)
		{
			VerifyResultCollection _download = DownloadPattern(patternName, skipCorrection);
			if (_download.IsSucceed==false) return _download;

			// This selects the sequence named after the pattern; for example, a pattern named a"b
			// is sent as "seq:a""b".
			SG.SendSCPI(":source:rad:arb:wav " + @"""seq:"+EscapeScpiString(patternName)+@"""");

			//set signal properties
			SignalProperties _prop = RefPatternLibrary[patternName].SigProps;
			// Calibration, marker and pulse-modulation settings are applied first; the ALC/ARB
			// step comes last because it turns ARB on.
			SetCalPropertiesToSG(_prop);
			SetMakrerPropertiesToSG(_prop);
			SetPulseModProperitesToSG(_prop);
			SetAndSolveAlcAndArbCouple(_prop);


			//turn RF and modulation on
			SG.SendSCPI(":OUTPut:MODulation ON");
			SG.RFOutputEnabled = true;

			return _download;
		}

		public void Play(string patternName, bool overwrite)
		{
			// Playing requires both the waveform and the sequence file on the instrument; if
			// either is missing, overwrite decides between throwing and a full download with
			// corrections.
			if (HasArbFile(patternName)==false || HasSeqFile(patternName)==false)
			{
				if (!overwrite) throw new ProjectException_InvalidFile();
				else 
				{
					DownloadAndPlay(patternName, false);
					return;
				}
			}

			// set to play
			string scpi = @":source:rad:arb:wav ""seq:"+EscapeScpiString(patternName)+@"""";
			SG.SendSCPI(scpi);

			//set signal properties
			SignalProperties _prop = RefPatternLibrary[patternName].SigProps;
			SetCalPropertiesToSG(_prop);
			SetMakrerPropertiesToSG(_prop);
			SetPulseModProperitesToSG(_prop);
			SetAndSolveAlcAndArbCouple(_prop);

			//turn RF and modulation on
			SG.SendSCPI(":OUTPut:MODulation ON");
			SG.RFOutputEnabled = true;
		}
		public void StopPlay()
		{
			// Only ARB playback is stopped; RF output and the modulation state are left as they
			// are.
			SG.ArbEnabled = false;
		}
		
		public static string ProjectExtension
		{
			get{return _extPulseProject;}
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Quote a text for use inside a SCPI string parameter
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private static string EscapeScpiString(string text)
		{
			if (text==null) return text;
			// This doubles every double quote so the name can sit inside a quoted SCPI string;
			// null passes through unchanged.
			return text.Replace(@"""", @"""""");
		}

		/// <summary>
		/// Determine has a ArbData file is already on the SG
		/// </summary>
		/// <param name="patternName"></param>
		/// <returns></returns>
		private bool HasArbFile(string patternName)
		{
			// The name comparison ignores case, matching the catalog names on the instrument.
			string[] files = GetSeqFiles("WFM1");
			bool bExist = false;
			foreach( string file in files )
				if ( string.Compare(file, patternName, true)==0 )
				{
					bExist = true;
					break;
				}
			return bExist;
		}

		/// <summary>
		/// Determine has a ArbData file is already on the SG
		/// </summary>
		/// <param name="patternName"></param>
		/// <returns></returns>
		private bool HasSeqFile(string patternName)
		{
			string[] files = GetSeqFiles("Seq");
			bool bExist = false; ;
			foreach( string file in files )
				if ( string.Compare(file, patternName, true)==0 )
				{
					bExist = true;
					break;
				}
			return bExist;
		}
		/// <summary>
		/// Determine if a option is available on the SG
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		private bool HasOption(int option)
		{
			// The option reply is split on commas, spaces and quotes, and each token is parsed as
			// a base-10 number; tokens that fail to parse, including empty ones, are skipped by
			// the empty catch.
			string str = SG.Query(":DIAG:info:OPT?");
			string[] opts = str.Split(new char[]{',',' ','"'});
			foreach( string opt in opts)
			{
				try
				{
					if (Convert.ToInt64(opt, 10)==option)
						return true;
				}
				catch{}
			}
			return false;
		}

	
		/// <summary>
		/// Determine if a option is supported, normally this is for custom options
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		private bool HasOption(string option)
		{
			string str = SG.Query(":DIAG:info:OPT?");
			string[] opts = str.Split(new char[]{',',' ','"'});
			foreach( string opt in opts)
			{
				// Custom options are matched as text with case ignored, so they need no numeric
				// parse.
				if (string.Compare(opt, option, true)==0)
					return true;
			}
			return false;
		}

		private void SetPulseModProperitesToSG(SignalProperties prop)
		{
			if (prop.PulseModulatorOn)
			{
				// With PulseModulatorOn, marker 4 drives pulse modulation and ALC hold is cleared;
				// otherwise marker 4 drives ALC hold and pulse routing is cleared.
				SG.SendSCPI("RAD:ARB:MDES:ALCH None" );
				SG.SendSCPI("RAD:ARB:MDES:PULS M4");
			}
			else
			{
				SG.SendSCPI("RAD:ARB:MDES:PULS NONE" );
				SG.SendSCPI("RAD:ARB:MDES:ALCH M4");
			}
		}
		private void SetMakrerPropertiesToSG(SignalProperties prop)
		{
			if (prop.MarkerPolarityPos)
			{
				SG.SendSCPI("RAD:ARB:MARK:POL POS");
			}
			else
			{
				SG.SendSCPI("RAD:ARB:MARK:POL NEG");
			}
		}
		private void SetAndSolveAlcAndArbCouple(SignalProperties prop)
		{
			// Automatic ALC bandwidth is switched off first so that the fixed bandwidth of 10000
			// sent next is the value that takes effect.
			SG.SendSCPI(":POWer:ALC:BANDwidth:auto 0");
			SG.SendSCPI(":POWer:ALC:BANDwidth 10000");

			// AllNarrowPulses is stored on the signal properties during DownloadPattern, so a Play
			// without a fresh download uses the value from the last download.
			if (prop.AllNarrowPulses && prop.ALCActive)
			{
				SG.AlcEnabled=false;					//did this so that alc does not get toggled twice
				SG.ArbEnabled=true;
				SG.AlcEnabled=true;
			}
			else if(prop.AllNarrowPulses && prop.ALCActive == false)
			{
				SG.AlcEnabled=false;
				SG.ArbEnabled=true;
			}
			else
			{
				SG.AlcEnabled=prop.ALCActive;			//this will set it to false alc not active, or send :source:alc on
				SG.ArbEnabled=true;						//turn on later so that there is power at the signal
			}

		}
		private void SetCalPropertiesToSG(SignalProperties prop)
		{
			//The Amplitude coupling and attenuator coupling preferences get handled here
			if (prop.AttenuatorHold == true)
			{ 
				//Fixed attenuation setting is what the pulse sets it RF attenuator to
				if (SG.IsPVSGC() == true)
				{	
					//this is limited to +/- 3dB on E8267C,  E8267D will not allow this command for external attenuator
					SG.SendSCPI("POW:ATT:AUTO OFF"); 
					// Invariant culture keeps the decimal point as '.', whatever the machine
					// locale.
					SG.SendSCPI("POW:ATT " + prop.Attenuation.ToString(CultureInfo.InvariantCulture) + "dB"); //gets set to max
					SG.SendSCPI("POW:ALC:LEV " + prop.ALCLeveldBm.ToString(CultureInfo.InvariantCulture) + "dB"); 
				}
				else
				{
					// Power is set while the attenuator is still in its current mode, and then
					// auto attenuation is switched off, which holds the attenuator at its present
					// setting.
					SG.RFPower = prop.AmplitudeDBm;
					SG.SendSCPI("POW:ATT:AUTO OFF");
				}
			}
			else if (prop.AttenuatorHold == false) //will still anmd the Amplitude and ALC as well in the second case
			{
				//regular operation - RF Attenuator keeps up with frequency and internal needs
				SG.SendSCPI("POW:ATT:AUTO ON"); 
				SG.RFPower = prop.AmplitudeDBm;
			}

			// The IQ attenuator, baseband filter, frequency and sample rate are sent in both
			// attenuator cases.
			SG.IQAttenuator = prop.ModAttenuation;
		
			SG.SendSCPI("DM:BBFilter "+ prop.BasebandFilerHz.ToString(CultureInfo.InvariantCulture));

			SG.RFFrequency = prop.FrequencyHz;

			SG.SampleFrequency = prop.SamplingRateHz;
		}

		private string[] GetSeqFiles(string fileHeader)
		{
			// This builds a catalog query such as :MMEM:CAT? "Seq:" by replacing the placeholder
			// with the given header.
			string _scpi = @":MMEM:CAT? ""FileHeader:""";
			_scpi = _scpi.Replace("FileHeader", fileHeader);

			ArrayList fileList = new ArrayList();

			string str = SG.Query(_scpi);
			// A null or empty reply means no files and yields an empty array.
			if (str==null) return new string[0];
			if (str.Length<=0) return new string[0];

			int nIndex1 = 0;
			int nIndex2 = 0;

			nIndex1 = str.IndexOf(@"""" , nIndex1);
			if (nIndex1>0)
				nIndex2 = str.IndexOf(@"""",nIndex1+1);

			// Each quoted entry is split on commas and its first field is taken as the file name;
			// for example, the reply 100,200,"a,BIN,10","b,BIN,20" yields a and b.
			while (nIndex1>=0 && nIndex2>nIndex1)
			{
				string file = str.Substring(nIndex1+1, nIndex2-nIndex1-1);
				string[] items = file.Split(',');
				// An entry with fewer than three comma-separated fields throws instead of being
				// skipped.
				if (items.Length<3) throw new Exceptions.UnexpectedException("invalid file info");

				fileList.Add(items[0]);

				nIndex1 = str.IndexOf(@"""",nIndex2+1);
				if (nIndex1>0) nIndex2 = str.IndexOf(@"""",nIndex1+1);
			}

			return (string[])fileList.ToArray(typeof(string));
		}


		private ArbData CreateSignal(string patternName, out string SeqSCPI, out bool allNarrowPulses)
		{
			if (_refPatternLibrary==null) throw new VerificationException(StringResource.InvalidPatternLibrary);
			PatternGenerator _pattern = _refPatternLibrary[patternName];
			if (_pattern==null) 
				throw new VerificationException(StringResource.GetNoPatternStr(patternName));

			SignalGenerator _sg = null;
			try
			{
				// A failed generator connection is swallowed here and the compressor gets null, so
				// signals can still be built offline.
				_sg = SG;
			}
			catch 
			{
				_sg = null;
			}
		
			Compressor _compressor;
			Pattern _in_p;

			_compressor = new Compressor(_pattern.SigProps ,_sg); 
			_in_p = _pattern.CreatePattern();
			// The narrow-pulse test runs on the uncompressed pattern.
			allNarrowPulses = IsAllNarrowPulses(_in_p);

			Signal _signal = _compressor.Apply(_in_p);
			// The sequence and the waveform are both named after the pattern, and the marker table
			// is embedded in the SCPI.
			SeqSCPI = _signal.Descriptor.ToSCPI(patternName, patternName, _signal.Properties.MarkerTable);
			_signal.WaveForm.Name = patternName;

			return _signal.WaveForm;
		}

		/// <summary>
		/// Append extension to the file name
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private string AppendExt(string filename)
		{
			// For example, "proj" gives "proj.pbp", "proj.PBP" stays unchanged because case is
			// ignored, "proj.txt" gives "proj.txt.pbp", and ".pbp" (dot at index 0) gives
			// ".pbp.pbp".
			int n = filename.LastIndexOf(".");
			string _ext = "."+ _extPulseProject;
			if (n>0)
			{
				string old_ext = filename.Substring(n);
				if (string.Compare(old_ext,_ext, true)==0)
				{
					return filename;
				}
				else
				{
					return filename + _ext;
				}
			}
			else
			{
				return filename + _ext;
			}
		}
		
		/// <summary>
		/// is any sub library or sub object dirty
		/// </summary>
		/// <returns></returns>
		protected override bool IsAnyChildDirty()
		{

			if( base.IsAnyChildDirty() ) return true;
			if (this.RefPatternLibrary==null) return false;
			// When a pattern library exists, its pulse library is read without a null check.
			if (this.RefPatternLibrary.IsDirty) return true;
			if (this.RefPulseLibrary.IsDirty) return true;
			return false;
		}

		/// <summary>
		/// set alls sub library and object clean
		/// </summary>
		protected override void SetAllChildClean()
		{
			base.SetAllChildClean ();
			// The base objects are always cleaned; the child libraries are cleaned only when a
			// project is open.
			if (this.RefPatternLibrary==null) return;
			this.RefPatternLibrary.CleanDirt();
			this.RefPulseLibrary.CleanDirt();
		}

		private void VerifyFWVersion()
		{
			// The required minimum in AppInfo is rewritten on every call according to the
			// generator family that IsEVSGC reports.
			if (this.SG.IsEVSGC())
			{
				this._appinfo.MinimumFirmwareVersion = "C.03.60";
			}
			else
			{
				this._appinfo.MinimumFirmwareVersion = "C.03.05";
			}
			if (!this._appinfo.IsFirmwareVersionSupported( GetFWVersion( this.SG )))
			{
				throw new Exceptions.FWNotSupportedException(this._appinfo.MinimumFirmwareVersion);
			}
		}

		private string GetFWVersion(SignalGenerator sg)
		{
			verifySG( sg );

			string strIdn = sg.Query("*IDN?");
			try
			{
				// In an IEEE 488.2 *IDN? reply the fourth comma field is the firmware revision; a
				// reply with fewer than four fields, or an empty fourth field, becomes
				// InvalidVersionFormatException.
				string sVer = strIdn.Split(',')[3];
				if( sVer.Length > 0 )
					return sVer;
				else
					throw new InvalidVersionFormatException();
			}
			catch(Exception)
			{
				throw new InvalidVersionFormatException();
			}
		}

		private void verifySG(SignalGenerator sg)
		{
			if( sg == null )
				throw new ProjectException_InvalidSG(StringResource.InvalidSG);
		}

		private bool IsAllNarrowPulses( Pattern pattern)
		{
			foreach(PatternItem item in pattern)
			{
				// Any item whose 100-to-100 width reaches the narrow-pulse limit makes the result
				// false; an empty pattern counts as all narrow.
				if( item.RefPulse.Pulse100To100RangenSecond >= HWLimit.NarrowPulseSize_Sec   ) 
					return false;
			}
			return true;
		}
		#endregion

	}

	#region Exceptions


	/// <summary>
	/// Exception from downloading to SG
	/// </summary>
	public class ProjectException_InvalidFile: Exception
	{
		public ProjectException_InvalidFile ( ):base()
		{
		}
	}

	/// <summary>
	/// Exception thrown when the SG is not setup properly
	/// </summary>
	public class ProjectException_InvalidSG : Exception
	{
		private static string MakeMessage(string message)
		{
			// The detail text is appended after the generic invalid-generator text.
			return StringResource.InvalidSG + ": " + message;
		}
		public ProjectException_InvalidSG(string message):base(MakeMessage(message))
		{
		}
		public ProjectException_InvalidSG () :base(StringResource.InvalidSG)
		{
		}

	}

	public class  ProjectException_InvalidSA : Exception
	{
		/// <summary>
		/// The remedy text is kept on its own line after the detail.
		/// </summary>
		private static string solve = "\n" + StringResource.InvalidSASolve;
		private static string MakeMessage(string Message)
		{
			return StringResource.InvalidSA +": "+Message+StringResource.Space+solve;
		}
		public ProjectException_InvalidSA(string message) :base(MakeMessage(message))
		{
		}
		public  ProjectException_InvalidSA() : base(MakeMessage(""))
		{
		}

	}
	#endregion

	#region Special Binder for Deserialization
	/// <summary>
	/// Special bing for this binary serialization
	/// </summary>
	internal class ProjectPersistBinder : SerializationBinder
	{
		public ProjectPersistBinder():base()
		{
		}
		
		/// <summary>
		/// Every type is looked up by name in this assembly, whatever assembly the stream names; an
		/// unknown name throws SerializationException, which Load reports as an incompatible file
		/// version.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type _type=null;
			_type = typeof(ProjectPersistBinder).Assembly.GetType(typeName);
			if (_type==null)
				throw new SerializationException(typeName);
			return _type;
		}
	}
	#endregion
	


}
