using Internals.Json;
using Internals.Json.Newtonsoft.Converters;
using Internals.Synchronization;

namespace TcHmiSrv.Tools.Json.Newtonsoft.Converters.Direct;

/// <summary>
/// Class that provides a static instance of a specific <see cref="DirectJsonConverter{T}"/>.
/// </summary>
/// <typeparam name="T">The type that can be converted using the converter.</typeparam>
/// <typeparam name="TConverter">The type of the converter.</typeparam>
internal abstract class SlowDirectJsonConverter<T, TConverter> : DirectJsonConverter<T> where TConverter : DirectJsonConverter<T>, new()
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SlowDirectJsonConverter{T,TConverter}"/> class.
    /// </summary>
    /// <param name="jsonType">The type of the JSON data that can be read or written using the converter.</param>
    protected SlowDirectJsonConverter(JsonType jsonType) : base(jsonType) { }

    /// <summary>
    /// Creates an instance of the converter.
    /// </summary>
    /// <returns>The created converter.</returns>
    private static DirectJsonConverter<T> CreateConverter()
    {
        // Each access to Converter or SlowConverter's value shares one instance per closed generic
        // type; the two properties hold separate instances.
        return new TConverter();
    }

    /// <summary>
    /// Gets the slow converter.
    /// </summary>
    public static Slow<DirectJsonConverter<T>> SlowConverter { get; } = new(CreateConverter);

    /// <summary>
    /// Gets the converter.
    /// </summary>
    public static DirectJsonConverter<T> Converter { get; } = CreateConverter();
}
