/*
 * Reports an ALC level out of range, passing the clip value and message unchanged to
 * DoubleValueOverrangeException.
 */
namespace SolleTix.Engine.Exceptions {
    public class ALCLevelOverRangeException : DoubleValueOverrangeException {
        public ALCLevelOverRangeException(double clipValue, string message) : base(clipValue, message) {
        }
    }
}
