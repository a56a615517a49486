#nullable enable
namespace Internals.DotNet
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.Versioning;

    using CompilerGeneratedAttribute = System.Runtime.CompilerServices.CompilerGeneratedAttribute;

    /// <summary>
    /// Provides helper methods for undocumented <see cref="Assembly"/> features.
    /// </summary>
    [CompilerGenerated]
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Gets the name of the .NET target framework of the specified .NET assembly.
        /// </summary>
        /// <param name="assembly">The assembly to extract the name of the .NET target framework from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="assembly" /> is <see langword="null"/>.</exception>
        /// <exception cref="BadImageFormatException">The .NET target framework could not be extracted from the specified assembly.</exception>
        /// <exception cref="CustomAttributeFormatException">The format of custom attribute <see cref="TargetFrameworkAttribute"/> is invalid.</exception>
        /// <returns>The name of the .NET target framework if the attribute supplies a constructor argument, otherwise <see langword="null" />.</returns>
        public static string? GetTargetFramework(this Assembly assembly)
        {
            // A missing TargetFrameworkAttribute counts as a malformed image, not as a null
            // result.
            var attribute = assembly.GetCustomAttributeData(s_attributeTypeTargetFramework) ?? throw new BadImageFormatException($"Cannot get the .NET target framework from the specified assembly.", assembly.Location);

            // Only the first constructor argument is read, because every branch of the loop body
            // either returns or throws.
            foreach (var argument in attribute.ConstructorArguments)
            {
                var argumentType = argument.ArgumentType;

                // Types are compared by full name, so a string type that comes from another load
                // context still matches.
                if (!string.Equals(argumentType.FullName, s_argumentTypeString.FullName, StringComparison.Ordinal))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument must be of type '{s_argumentTypeString}' instead of '{argumentType}'.");
                }

                // The invariant culture keeps the conversion independent of the current thread
                // culture.
                var targetFramework = Convert.ToString(argument.Value, CultureInfo.InvariantCulture);

                if (string.IsNullOrEmpty(targetFramework))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument cannot be null or empty.");
                }

                return targetFramework;
            }

            // Reached only when the attribute has no constructor arguments.
            return default;
        }

        /// <summary>
        /// Gets the .NET target framework moniker of the specified .NET assembly.
        /// </summary>
        /// <param name="assembly">The assembly to extract the name of the .NET target framework from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="assembly" /> is <see langword="null"/>.</exception>
        /// <exception cref="BadImageFormatException">The .NET target framework could not be extracted from the specified assembly.</exception>
        /// <exception cref="CustomAttributeFormatException">The format of custom attribute <see cref="TargetFrameworkAttribute"/> is invalid.</exception>
        /// <returns>The <see cref="TargetFrameworkMoniker"/> of the .NET target framework of the specified assembly.</returns>
        public static TargetFrameworkMoniker GetTargetFrameworkMoniker(this Assembly assembly)
        {
            // A null framework name is treated the same way as a missing attribute.
            var attribute = assembly.GetTargetFramework() ?? throw new BadImageFormatException($"Cannot get the .NET target framework from the specified assembly.", assembly.Location);
            // The expected form has exactly one comma, e.g. ".NETCoreApp,Version=v8.0" splits into
            // ".NETCoreApp" and "Version=v8.0"; a name with a profile adds a third fragment and is
            // rejected.
            var fragments = attribute.Split(',');

            if (fragments is null || fragments.Length != 2)
            {
                throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid: {attribute}");
            }

            // The two fragments are passed through unparsed, so the display name and the
            // "Version=v" part reach the constructor as they were read.
            return new TargetFrameworkMoniker(fragments[0], fragments[1]);
        }

        /// <summary>
        /// Gets <see cref="CustomAttributeData"/> from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to get the custom attribute data of.</param>
        /// <param name="name">The full name of the custom attribute to get.</param>
        /// <exception cref="ArgumentNullException"><paramref name="assembly" /> or <paramref name="name" /> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="name" /> is an empty string ("").</exception>
        /// <returns>The custom attribute data instance if its is defined on the specified assembly, otherwise <see langword="null" />.</returns>
        public static CustomAttributeData? GetCustomAttributeData(this Assembly assembly, string name)
        {
            // The assembly is checked here because the Type overload does not check it before
            // delegating.
            ArgumentNullExceptionExtensions.ThrowIfNull(assembly);
            ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(name);

            foreach (var current in assembly.CustomAttributes)
            {
                var type = current.AttributeType;

                // The match is ordinal on the full name, so an attribute type with the same full
                // name from another assembly also matches, and the first one found wins.
                if (string.Equals(type.FullName, name, StringComparison.Ordinal))
                {
                    return current;
                }
            }

            return default;
        }

        /// <summary>
        /// Gets <see cref="CustomAttributeData"/> from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to get the custom attribute data of.</param>
        /// <param name="type">The type of the attribute to get.</param>
        /// <exception cref="ArgumentNullException"><paramref name="assembly" /> or <paramref name="type" /> is <see langword="null"/>.</exception>
        /// <returns>The custom attribute data instance if its is defined on the specified assembly, otherwise <see langword="null" />.</returns>
        public static CustomAttributeData? GetCustomAttributeData(this Assembly assembly, Type type)
        {
            // A type without a full name, such as a generic parameter, makes the call below fail
            // on null instead of throwing here.
            ArgumentNullExceptionExtensions.ThrowIfNull(type);

            return assembly.GetCustomAttributeData(type.FullName!);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_attributeTypeTargetFramework = typeof(TargetFrameworkAttribute);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_argumentTypeString = typeof(string);
    }
}
