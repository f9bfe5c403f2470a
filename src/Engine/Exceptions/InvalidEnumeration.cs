/*
 * Two type errors, for invalid modulation and pulse types, each passing a fixed message to
 * InvalidTypeException.
 */
namespace SolleTix.Engine.Exceptions {
    public class InvalidModulationTypeException : InvalidTypeException {
        public InvalidModulationTypeException() : base(StringResource.InvalidModType) {
        }
    }

    public class InvalidPulseTypeException : InvalidTypeException {
        public InvalidPulseTypeException() : base(StringResource.InvalidPulseType) {
        }
    }
}
