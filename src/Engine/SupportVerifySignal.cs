/*
 * Verification runs once per source: VerifySignal returns early when the result already reports
 * Source as verified, and otherwise calls the subclass's Verify.
 */
namespace SolleTix.Engine
{
	internal interface ISupportVerifySignal
	{
		void VerifySignal(VerifyResultCollection result, SignalProperties sigProp);
	} 

	internal abstract class SupportVerifySignal: ISupportVerifySignal
	{
		public SupportVerifySignal()
		{
		}

		public void VerifySignal( VerifyResultCollection result, SignalProperties sigProp )
		{
			if( result.IsObjectVerified( Source ) ) return;
			Verify( result, sigProp );
		}

		abstract protected void Verify( VerifyResultCollection result, SignalProperties sigProp );

		abstract protected object Source{ get; }
	}
}
