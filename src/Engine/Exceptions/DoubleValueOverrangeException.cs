using System;

namespace SolleTix.Engine.Exceptions {
    /// <summary>
    /// Exception thrown whenever a double value is outside the acceptable range
    /// </summary>
    public class DoubleValueOverrangeException : InvalidParameterException {
        private double _clipValue = 0;

        public DoubleValueOverrangeException(double clipValue, string message) : base(message) {
            _clipValue = clipValue;
        }

        /// <summary>
        /// Read-only, set only by the constructor, which does not validate it, so it may be NaN or
        /// infinite.
        /// </summary>
        public double ClipValue{
            get{return _clipValue;}
        }
    }
}
