using System;
using System.Runtime.Serialization;

namespace SolleTix.Engine
{
    /// <summary>
    /// Custom profile generator.
    /// </summary>
    [Serializable]
    public class EnvelopeGenerator_CustomProfile : EnvelopeGenerator
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EnvelopeGenerator_CustomProfile() : base(new Envelope_Custom()) { }

        #region Deserialization Support

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public EnvelopeGenerator_CustomProfile(SerializationInfo info, StreamingContext context)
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
            // The default constructor supplies a throwaway template, which Copy replaces with a
            // clone of this generator's template.
            EnvelopeGenerator_CustomProfile result = new EnvelopeGenerator_CustomProfile();
            result.Copy(this);
            return result;
        }

        #endregion

        /// <summary>
        /// Copy from another generator of the same type.
        /// </summary>
        /// <param name="copy">The generator to copy from.</param>
        public void Copy(EnvelopeGenerator_CustomProfile copy)
        {
            // The base Copy enforces an exact runtime type match and clones the template.
            base.Copy(copy);
        }

        /// <summary>
        /// Gets the abstracted template
        /// </summary>
        public Envelope_Custom Template
        {
            // This hides the base Template. 'as' gives null rather than throwing when the stored
            // template is not Envelope_Custom.
            get { return base.Template as Envelope_Custom; }
        }

        /// <summary>
        /// Create an envelope instance.
        /// </summary>
        /// <returns>An envelope instance.</returns>
        protected override Envelope GetNewEnvelopeInstance()
        {
            // A copy of the template is returned, so per-envelope jitter never alters the
            // template.
            return new Envelope_Custom(this.Template);
        }

        /// <summary>
        /// Create a compatible template.
        /// </summary>
        /// <returns>A compatible template.</returns>
        protected override Envelope CreateTemplate()
        {
            // This is used only as the fallback when the serialized template cannot be read.
            return new Envelope_Custom();
        }
    }
}
