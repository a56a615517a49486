// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;

namespace Newtonsoft.Json.Schema.Generation
{
    /// <summary>
    /// Which generated schemas get an "$id" so that further uses can refer to them.
    /// </summary>
    [Flags]
    public enum SchemaReferenceHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        Dictionaries = 4,
        All = Objects | Arrays | Dictionaries,
    }

    /// <summary>
    /// What a type's "$id" is made of.
    /// </summary>
    public enum SchemaIdGenerationHandling
    {
        None = 0,
        TypeName = 1,
        FullTypeName = 2,
        AssemblyQualifiedName = 3,
    }

    /// <summary>
    /// Inline leaves identified schemas where they are used; Definitions also collects them under
    /// the root's "definitions" (ExtensionData), from where the writer refers to them.
    /// </summary>
    public enum SchemaLocationHandling
    {
        Inline = 0,
        Definitions = 1,
    }

    /// <summary>
    /// Default keeps the order of the type's contract; Alphabetical sorts the properties by name.
    /// </summary>
    public enum SchemaPropertyOrderHandling
    {
        Default = 0,
        Alphabetical = 1,
    }
}
