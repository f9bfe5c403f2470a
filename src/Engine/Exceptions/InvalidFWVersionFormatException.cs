/*
 * Reports an unrecognized firmware version format, always titled InvalidFWVersionFormat; that same
 * text is also the message unless the caller supplies one.
 */
namespace SolleTix.Engine.Exceptions {
    public class InvalidVersionFormatException : PulseBuildingException {
        public InvalidVersionFormatException() : base(StringResource.InvalidFWVersionFormat, StringResource.InvalidFWVersionFormat) {
        }

        public InvalidVersionFormatException(string message) : base(StringResource.InvalidFWVersionFormat, message) {
        }
    }
}
