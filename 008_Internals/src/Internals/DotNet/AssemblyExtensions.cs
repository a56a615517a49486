namespace Internals.DotNet
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Versioning;

    /// <summary>
    ///   Provides extension members for the <see cref="Assembly" /> type.
    /// </summary>
    internal static class AssemblyExtensions
    {
        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_argumentTypeString = typeof(string);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_attributeTypeTargetFramework = typeof(TargetFrameworkAttribute);

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        ///   Gets custom attribute data for the specified custom attribute type in the specified assembly
        ///   by using the current reflection execution context, or <c>null</c> if there is no matching attribute.
        /// </summary>
        /// <param name="assembly">
        ///   The source <see cref="Assembly" />.
        /// </param>
        /// <param name="name">
        ///   The full name of the custom attribute.
        ///   It must be fully qualified including its namespace but not its assembly.
        /// </param>
        /// <returns>
        ///   A <see cref="CustomAttributeData" /> with data about the attribute,
        ///   or <c>null</c> if the attribute is not found.
        /// </returns>
        /// <remarks>
        ///   This method does not create instances of the custom attributes
        ///   when you inspect them in the reflection-only context.
        ///   Instead, you work with objects of type <see cref="CustomAttributeData" />,
        ///   which you can use to find out what instantiating the attributes would look like if
        ///   they were to be created.
        ///   The attributes returned by the <see cref="GetCustomAttributesData" /> method are
        ///   attributes that might apply to this member based on the attribute usage defined for the attribute's type.
        /// </remarks>
        public static CustomAttributeData? GetCustomAttributeData(this Assembly assembly, string name)
        {
            // Both checks run before the loop so a null assembly or an empty name fails at once
            // instead of during enumeration.
            assembly.ThrowIfNull(nameof(assembly));
            name.ThrowIfNullOrEmpty(nameof(name));

            foreach (CustomAttributeData attribute in assembly.CustomAttributes)
            {
                Type attributeType = attribute.AttributeType;
                // Ordinal comparison of full names matches the attribute by name only, so an
                // attribute type loaded from another context or assembly copy still matches.
                if (string.Equals(attributeType.FullName, name, StringComparison.Ordinal))
                {
                    // Only the first matching attribute is returned; later ones of the same name
                    // are ignored.
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>
        ///   Gets custom attribute data for the specified <see cref="Type" /> in the specified
        ///   <see cref="Assembly" />, or <c>null</c> if there is no matching attribute.
        /// </summary>
        /// <param name="assembly">
        ///   The source <see cref="Assembly" />.
        /// </param>
        /// <param name="type">
        ///   The <see cref="Type" /> of the custom attribute.
        /// </param>
        /// <returns>
        ///   A <see cref="CustomAttributeData" /> with data about the attribute,
        ///   or <c>null</c> if the attribute is not found.
        /// </returns>
        /// <remarks>
        ///   This method does not create instances of the custom attributes
        ///   when you inspect them in the reflection-only context.
        ///   Instead, you work with objects of type <see cref="CustomAttributeData" />,
        ///   which you can use to find out what instantiating the attributes would look like if
        ///   they were to be created.
        ///   The attributes returned by the <see cref="GetCustomAttributesData" /> method are
        ///   attributes that might apply to this member based on the attribute usage defined for the attribute's type.
        /// </remarks>
        public static CustomAttributeData? GetCustomAttributeData(this Assembly assembly, Type type)
        {
            type.ThrowIfNull(nameof(type));

            // FullName is null only for generic parameters or open constructed types, which are
            // not valid attribute types here.
            return assembly.GetCustomAttributeData(type.FullName!);
        }

        /// <summary>
        ///   Gets the target framework of the specified .NET assembly.
        /// </summary>
        /// <param name="assembly">
        ///   The source <see cref="Assembly" />.
        /// </param>
        /// <returns>
        ///   The target framework of the <paramref name="assembly" />, for example <c>.NETCoreApp,Version=v5.0</c>.
        /// </returns>
        /// <exception cref="BadImageFormatException">
        ///   Cannot get the .NET target framework from the specified assembly.
        /// </exception>
        /// <exception cref="CustomAttributeFormatException">
        ///   Format of custom attribute '<see cref="TargetFrameworkAttribute" />' is invalid: {0}
        /// </exception>
        public static string? GetTargetFramework(this Assembly assembly)
        {
            // An assembly without the attribute is treated as a bad image rather than returning
            // null, so callers never see a missing attribute as a null result.
            CustomAttributeData targetFrameworkAttribute = assembly.GetCustomAttributeData(s_attributeTypeTargetFramework)
                ?? throw new BadImageFormatException("Cannot get the .NET target framework from the specified assembly.", assembly.Location);

            foreach (CustomAttributeTypedArgument targetFramework in targetFrameworkAttribute.ConstructorArguments)
            {
                Type argumentType = targetFramework.ArgumentType;

                // Types are compared by full name so that a string argument from reflection-only
                // loading still counts as a string.
                if (!string.Equals(argumentType.FullName, s_argumentTypeString.FullName, StringComparison.Ordinal))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument must be of type '{s_argumentTypeString}' instead of '{argumentType}'.");
                }

                // Invariant culture keeps the text of the moniker independent of the current
                // culture.
                string? targetFrameworkString = Convert.ToString(targetFramework.Value, CultureInfo.InvariantCulture);

                if (string.IsNullOrEmpty(targetFrameworkString))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument cannot be null or empty.");
                }

                // Only the first constructor argument is read; the attribute's framework name is
                // its single constructor argument.
                return targetFrameworkString;
            }

            // Reached only if the attribute has no constructor arguments.
            return null;
        }

        /// <summary>
        ///   Gets the target framework moniker from the specified .NET assembly.
        /// </summary>
        /// <param name="assembly">
        ///   The source <see cref="Assembly" />.
        /// </param>
        /// <returns>
        ///   The target framework of the <paramref name="assembly" />, for example <c>net5.0</c>.
        /// </returns>
        /// <remarks>
        ///   To parse the target framework name into an object use the <see cref="TargetFrameworkMoniker.TryParse" /> method
        ///   or generally the <see cref="TargetFrameworkMoniker" /> constructor.
        /// </remarks>
        /// <exception cref="BadImageFormatException">
        ///   Cannot get the .NET target framework from the specified assembly.
        /// </exception>
        /// <exception cref="CustomAttributeFormatException">
        ///   Format of custom attribute '<see cref="TargetFrameworkAttribute" />' is invalid: {0}
        /// </exception>
        public static TargetFrameworkMoniker GetTargetFrameworkMoniker(
            this Assembly assembly)
        {
            string targetFramework = assembly.GetTargetFramework() ?? throw new BadImageFormatException("Cannot get the .NET target framework from the specified assembly.", assembly.Location);
            // For example ".NETCoreApp,Version=v5.0" splits into ".NETCoreApp" and "Version=v5.0";
            // a profile part would give three parts and is rejected below.
            string[] targetFrameworkParts = targetFramework.Split(',');

            // Split never returns null, so only the length check can fail.
            if (null == targetFrameworkParts || targetFrameworkParts.Length != 2)
            {
                throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid: {targetFramework}");
            }
            else
            {
                // Passes the raw identifier and version text unchanged to a constructor taking two
                // strings.
                return new TargetFrameworkMoniker(targetFrameworkParts[0], targetFrameworkParts[1]);
            }
        }

        #endregion Public Methods
    }
}
