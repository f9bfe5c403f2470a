/*
 * Verification error that passes a fixed literal title and the caller's message to
 * PulseBuildingException.
 */
namespace SolleTix.Engine.Exceptions {
    public class VerificationException : PulseBuildingException {
        public VerificationException(string message) : base("Verificaton", message) {
        }
    }
}
