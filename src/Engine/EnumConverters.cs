namespace SolleTix.Engine
{
    /// <summary> 
    /// Provides a set of functions to convert remoting-friendly enums to engine enums and vice versa.
    /// This class cannot be inherited.
    /// </summary>
    internal sealed class EnumConverters
    {
        // Declared to adhere to coding standards. This class has only static methods and props since it is merely a utility class.
        private EnumConverters() 
        { }

        #region JitterType to/from engine
        /// <summary> 
        /// Converts a remoting-friendly JitterType value into an engine-internal JitterType value.
        /// <param name="jitterType">The remoting-friendly enum value to be converted into an engine enum value.</param>
        /// </summary>
        public static TimeJitter.JitterType ToEngine(MireRia.JitterType jitterType)
        {
            // Any API value other than Gaussian or Uniform maps to NoJitter, including values cast
            // from integers that the enum does not define.
            if (jitterType == MireRia.JitterType.Gaussian)
                return TimeJitter.JitterType.Gaussian;
            else if (jitterType == MireRia.JitterType.Uniform)
                return TimeJitter.JitterType.Uniform;
            else
                return TimeJitter.JitterType.NoJitter;
        }

        /// <summary> 
        /// Converts an engine-typed JitterType enum value into a remoting-friendly JitterType enum value.
        /// <param name="jitterType">The engine-typed enum value to be converted into a remoting-friendly JitterType enum value.</param>
        /// </summary>
        public static MireRia.JitterType ToAPI(TimeJitter.JitterType jitterType)
        {
            // The engine's NoJitter and any unmatched value both become None. The two enums name
            // the no-jitter member differently, so they cannot be converted by name.
            if (jitterType == TimeJitter.JitterType.Gaussian)
                return MireRia.JitterType.Gaussian;
            else if (jitterType == TimeJitter.JitterType.Uniform)
                return MireRia.JitterType.Uniform;
            else
                return MireRia.JitterType.None;
        }
        #endregion

    }
}
