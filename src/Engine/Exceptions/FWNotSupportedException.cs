/*
 * Builds a firmware-not-supported error titled FWNotSupport. Its message is the required-firmware
 * text, the given minimum version and "Or Later", joined by single spaces.
 */
namespace SolleTix.Engine.Exceptions {
    public class FWNotSupportedException : PulseBuildingException {
        private static string MakeMessage(string minFWVersion){
            return StringResource.AppNeedFWVersion + StringResource.Space + minFWVersion + StringResource.Space + StringResource.OrLater;
        }

        public FWNotSupportedException(string minFWVersion) : base(StringResource.FWNotSupport, FWNotSupportedException.MakeMessage(minFWVersion)) {
        }
    }
}
