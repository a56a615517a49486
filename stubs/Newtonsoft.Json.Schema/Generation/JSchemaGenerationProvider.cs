// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;

namespace Newtonsoft.Json.Schema.Generation
{
    /// <summary>
    /// Makes the schema for the types it accepts, in place of the generator's own rules. A null
    /// schema leaves the type to the next provider or to the generator.
    /// </summary>
    public abstract class JSchemaGenerationProvider
    {
        #region Methods

        public abstract JSchema GetSchema(JSchemaTypeGenerationContext context);

        public virtual bool CanGenerateSchema(JSchemaTypeGenerationContext context) => true;

        #endregion
    }

    public sealed class JSchemaTypeGenerationContext
    {
        #region Constructors

        internal JSchemaTypeGenerationContext(Type objectType, JSchemaGenerator generator)
        {
            ObjectType = objectType;
            Generator = generator;
        }

        #endregion

        #region Properties

        public Type ObjectType { get; }

        /// <summary>
        /// Generates within the running generation: the provider asking is not asked again for its
        /// own type, and schemas already made are reused.
        /// </summary>
        public JSchemaGenerator Generator { get; }

        #endregion
    }
}
