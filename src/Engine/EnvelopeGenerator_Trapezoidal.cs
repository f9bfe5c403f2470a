using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
    /// <summary>
    /// Generator for the Trapezoidal envelope
    /// </summary>
    [Serializable]
    public class EnvelopeGenerator_Trapezoidal : EnvelopeGenerator
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EnvelopeGenerator_Trapezoidal() : base(new Envelope_Std_Trapezoidal()) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public EnvelopeGenerator_Trapezoidal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Clone Support
        /// <summary>
        /// Clone a copy of the generator.
        /// </summary>
        /// <returns>The result instance.</returns>
        public override EnvelopeGenerator Clone()
        {
            // Builds a default instance first, then lets Copy overwrite its state from this
            // generator, so the clone holds this generator's settings rather than the defaults.
            EnvelopeGenerator_Trapezoidal result = new EnvelopeGenerator_Trapezoidal();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Create an envelope instance.
        /// </summary>
        /// <returns>An envelope instance.</returns>
        protected override Envelope GetNewEnvelopeInstance()
        {
            // New envelopes are built by copying Template, so each one starts with the template's
            // current rise, fall and width.
            return new Envelope_Std_Trapezoidal(Template);
        }
        #endregion

        /// <summary>
        /// Create a compatible template.
        /// </summary>
        /// <returns>A compatible template.</returns>
        protected override Envelope CreateTemplate()
        {
            // Keep this the same concrete type that GetNewEnvelopeInstance builds, because
            // Envelope_Std.Copy throws when runtime types differ.
            return new Envelope_Std_Trapezoidal();
        }
    }
}
