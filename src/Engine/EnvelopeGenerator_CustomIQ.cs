using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
    /// <summary>
    /// Custom IQ generator.
    /// </summary>
    [Serializable]
    public class EnvelopeGenerator_CustomIQ : EnvelopeGenerator
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EnvelopeGenerator_CustomIQ() : base(new Envelope_CustomIQ()) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public EnvelopeGenerator_CustomIQ(SerializationInfo info, StreamingContext context)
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
            // The new generator starts with a fresh template, which Copy then replaces with a
            // clone of this one's.
            EnvelopeGenerator_CustomIQ result = new EnvelopeGenerator_CustomIQ();
            result.Copy(this);
            return result;
        }

        #endregion

        /// <summary>
        /// Copy from another generator of the same type.
        /// </summary>
        /// <param name="copy">The generator to copy from.</param>
        public void Copy(EnvelopeGenerator_CustomIQ copy)
        {
            // The base Copy throws InvalidTypeException unless both generators have the same
            // runtime type.
            base.Copy(copy);
        }

        /// <summary>
        /// Gets the abstracted template
        /// </summary>
        public Envelope_CustomIQ Template
        {
            // This hides the base Template. Callers holding an EnvelopeGenerator reference get the
            // base property. 'as' yields null if the stored template is of another type.
            get { return base.Template as Envelope_CustomIQ; }
        }

        /// <summary>
        /// Create an envelope instance.
        /// </summary>
        /// <returns>An envelope instance.</returns>
        protected override Envelope GetNewEnvelopeInstance()
        {
            // A copy of the template is returned, so width jitter applied afterwards leaves the
            // template untouched.
            return new Envelope_CustomIQ(this.Template);
        }

        /// <summary>
        /// Create a compatible template.
        /// </summary>
        /// <returns>A compatible template.</returns>
        protected override Envelope CreateTemplate()
        {
            // This is the fallback template used when deserialization cannot read one.
            return new Envelope_CustomIQ();
        }
    }
}
