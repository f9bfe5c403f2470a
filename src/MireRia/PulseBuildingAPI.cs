/*
 * Declares the enumerations for pulse shape, modulation, chirp direction, jitter, event kind,
 * pattern-item reference target and connection kind (GPIB or TCP/IP).
 */
namespace MireRia
{
	public enum PulseType {Trapezoidal, RaisedCosine, CustomEnvelope, CustomIQ} ;
	public enum ModulationType {None, AMStep, FMStep, FMChirp, BPSK, CustomBPSK, QPSK, Barker} ;
	public enum FMChirpDeviationType {Ascending, Descending} ;
	public enum JitterType {None, Gaussian, Uniform} ;
	public enum EventType {None, PulseStart, PulseGate, SignalStart} ;

	#region enum PatternItemReferenceType
	public enum PatternItemReferenceType
	{
		Pulse,
		Pattern,
		Off
	}
	#endregion

    #region enum ConnectionType
    public enum ConnectionType
    {
        GPIB,
        TCPIP
    }
    #endregion
}
