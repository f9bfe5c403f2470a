/*
 * Reports an invalid pattern titled InvalidPattern. Given a pattern name, the message becomes
 * "name: message"; otherwise the title text is repeated as the message.
 */
namespace SolleTix.Engine.Exceptions {
    public class InvalidPatternException : PulseBuildingException {
        private static string MakeMessage(string patternName, string message){
            return patternName + ": " + message;
        }

        public InvalidPatternException(string patternName, string message) : base(StringResource.InvalidPattern, MakeMessage(patternName, message)) {
        }

        public InvalidPatternException() : base(StringResource.InvalidPattern, StringResource.InvalidPattern) {
        }
    }
}
