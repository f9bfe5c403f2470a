namespace SolleTix.Engine
{
	internal interface ISupportVerifySignal
	{
		void VerifySignal(VerifyResultCollection result, SignalProperties sigProp);
	}
}
