/*
 * Reports an invalid pulse titled InvalidPulse, with a message made of the pulse name, a colon and
 * a space, then the given text.
 */
namespace SolleTix.Engine.Exceptions {
    public class InvalidPulseException : PulseBuildingException {
        private static string MakeMessage(string pulseName, string message){
            return pulseName + ": " + message;
        }

        public InvalidPulseException(string pulseName, string message) : base(StringResource.InvalidPulse, MakeMessage(pulseName, message)) {
        }
    }
}
