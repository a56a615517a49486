/*
 * Shared base for the schema providers. Newtonsoft calls the sealed GetSchema(context), which
 * checks the context and passes its object type and generator to the abstract overload that each
 * subclass implements. GenerationProvider holds one TProvider instance per closed type. The
 * remaining helpers turn a Type into a schema reference: Unwrap pulls a TcHmiJSchemaGenerator out
 * of the wrapping generator by reflection, GenerateSchemaId asks it for an id, and
 * GenerateReference rewrites generic and array punctuation before building the reference.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;

namespace TcHmiSrv.Core.Tools.DynamicSymbols.Providers.Common
{
    /// <summary>
    /// The new() constraint on TProvider exists so the static GenerationProvider can construct the
    /// instance itself.
    /// </summary>
    internal abstract class DefaultJSchemaGenerationProvider<TProvider> : JSchemaGenerationProvider where TProvider : new()
    {
        #region Constants and Fields

        /// <summary>
        /// Name of the field that Unwrap reads on the generator's runtime type. Renaming that field
        /// would make Unwrap return null and fall back to plain type names.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const String FieldNameGenerator = "_generator";

        #endregion


        #region Properties

        /// <summary>
        /// A static member of a generic class, so each closed TProvider gets its own single
        /// instance, created once when that closed type is initialized.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId   = "object",
            Justification = "Member name by design required by framework.")]
        public static TProvider GenerationProvider { get; } = new TProvider();

        #endregion


        #region Methods

        /// <summary>
        /// Subclasses produce the schema here. They receive the already unpacked object type and
        /// generator from the sealed public GetSchema.
        /// </summary>
        protected abstract JSchema GetSchema(Type objectType, JSchemaGenerator generator);

        /// <summary>
        /// Swaps square brackets for parentheses in place and returns the result as a string; for
        /// example "System.Int32[]" becomes "System.Int32()". A null builder throws
        /// ArgumentNullException.
        /// </summary>
        private static String ReplaceArrayCharacters(StringBuilder stringBuilder)
        {
            if (null == stringBuilder)
            {
                throw new ArgumentNullException(nameof(stringBuilder));
            }
            stringBuilder.Replace('[', '(');
            stringBuilder.Replace(']', ')');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// String overload for ids of array types; the work is done in the StringBuilder overload.
        /// </summary>
        private static String ReplaceArrayCharacters(String definition)
        {
            var stringBuilder = new StringBuilder(definition);
            return ReplaceArrayCharacters(stringBuilder);
        }

        /// <summary>
        /// Removes generic backticks, then applies the bracket swap; for example
        /// "System.Collections.Generic.List`1[System.Int32]" becomes
        /// "System.Collections.Generic.List1(System.Int32)".
        /// </summary>
        private static String ReplaceGenericTypeCharacters(String definition)
        {
            var stringBuilder = new StringBuilder(definition);
            stringBuilder.Replace("`", String.Empty);
            return ReplaceArrayCharacters(stringBuilder);
        }

        /// <summary>
        /// Reads the wrapped TcHmiJSchemaGenerator from the generator's "_generator" field by
        /// reflection. It returns null when the generator is null, when the field is not found, or
        /// when its value is of another type. Callers treat null as "no custom generator".
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We explicitly want to hide all exceptions from json schema generators.")]
        protected static TcHmiJSchemaGenerator Unwrap(JSchemaGenerator generator)
        {
            if (null == generator)
            {
                return null;
            }
            var type = generator.GetType();
            var fieldInfo = type.GetField(FieldNameGenerator, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return fieldInfo?.GetValue(generator) as TcHmiJSchemaGenerator;
        }

        /// <summary>
        /// Needs a non-null objectType, otherwise ArgumentNullException. With no generator the id
        /// is Type.ToString(). Otherwise it uses the generator's own id, and a null or blank id
        /// throws InvalidOperationException instead of producing an empty reference.
        /// </summary>
        protected static String GenerateSchemaId(TcHmiJSchemaGenerator generator, Type objectType)
        {
            if (null == objectType)
            {
                throw new ArgumentNullException(nameof(objectType));
            }
            if (null == generator)
            {
                return objectType.ToString();
            }
            var id = generator.UnsafeGenerateSchemaId(objectType);
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new InvalidOperationException(String.Format("JSON schema ID for type '{0}' must not be null, empty, or consists only of white-space characters.", objectType));
            }
            return id;
        }

        /// <summary>
        /// URIs are escaped only when a generator exists and asks for it; a null generator means no
        /// escaping.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We explicitly want to hide all exceptions from json schema generators.")]
        protected static Boolean EscapeUri(TcHmiJSchemaGenerator generator)
        {
            return null != generator && generator.UnsafeEscapeUris();
        }

        /// <summary>
        /// Resolves the id, then rewrites it. The two checks are exclusive and the generic one runs
        /// first. An array of a generic type is not itself generic, so it gets only the bracket
        /// swap. The id then goes to JsonSchemaReferenceHelper together with the escaping flag.
        /// </summary>
        protected virtual String GenerateReference(Type objectType, JSchemaGenerator generator)
        {
            if (null == objectType)
            {
                throw new ArgumentNullException(nameof(objectType));
            }
            var tcHmiJSchemaGenerator = Unwrap(generator);
            var id = GenerateSchemaId(tcHmiJSchemaGenerator, objectType);
            if (objectType.IsGenericType)
            {
                id = ReplaceGenericTypeCharacters(id);
            }
            else if (objectType.IsArray)
            {
                id = ReplaceArrayCharacters(id);
            }
            return JsonSchemaReferenceHelper.CreateReference(id, EscapeUri(tcHmiJSchemaGenerator));
        }

        /// <summary>
        /// RelativeOrAbsolute lets plain type-name ids, which are not absolute URIs, be turned into
        /// a Uri.
        /// </summary>
        protected static Uri CreateUri(String uriString)
        {
            return new Uri(uriString, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Entry point called by Newtonsoft. A null context throws, and otherwise the call is
        /// forwarded unchanged to the abstract overload.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods",
            Justification = "Method by design shared. Type of argument really depends on linked generator implementation.")]
        public sealed override JSchema GetSchema(JSchemaTypeGenerationContext context)
        {
            if (null == context)
            {
                throw new ArgumentNullException(nameof(context));
            }
            return GetSchema(context.ObjectType, context.Generator);
        }

        #endregion
    }
}
