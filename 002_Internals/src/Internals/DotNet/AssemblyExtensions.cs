/*
 * Finds assembly-level attributes by comparing type full names against the attribute metadata,
 * without creating the attributes, and uses that lookup to read the target framework of an
 * assembly. GetTargetFrameworkMoniker calls GetTargetFramework. That method finds the
 * TargetFrameworkAttribute through the Type overload, which hands the type's full name to the
 * string overload, and returns the attribute's string argument.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;

namespace Internals.DotNet
{
    internal static class AssemblyExtensions
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_attributeTypeTargetFramework = typeof(TargetFrameworkAttribute);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Type s_argumentTypeString = typeof(string);

        public static CustomAttributeData GetCustomAttributeData(this Assembly assembly, string name)
        {
            assembly.ThrowIfNull(nameof(assembly));
            name.ThrowIfNullOrEmpty(nameof(name));

            // The first attribute whose full name matches is returned. The match is by name only,
            // so the identity of the Type object does not matter, and null means no attribute
            // matched.
            foreach (CustomAttributeData customAttributeData in assembly.CustomAttributes)
            {
                if (string.Equals(customAttributeData.AttributeType.FullName, name, StringComparison.Ordinal))
                {
                    return customAttributeData;
                }
            }

            return null;
        }

        public static CustomAttributeData GetCustomAttributeData(this Assembly assembly, Type type)
        {
            type.ThrowIfNull(nameof(type));
            return assembly.GetCustomAttributeData(type.FullName);
        }

        /// <summary>
        /// Throws BadImageFormatException when the attribute is absent. Returns null only if the
        /// attribute has no constructor arguments.
        /// </summary>
        public static string GetTargetFramework(this Assembly assembly)
        {
            CustomAttributeData targetFrameworkAttribute = assembly.GetCustomAttributeData(s_attributeTypeTargetFramework)
                    ?? throw new BadImageFormatException("Cannot get the .NET target framework from the specified assembly.", assembly.Location);

            // The loop returns or throws on its first pass, so only the first constructor argument
            // is ever examined.
            foreach (CustomAttributeTypedArgument constructorArgument in targetFrameworkAttribute.ConstructorArguments)
            {
                Type argumentType = constructorArgument.ArgumentType;

                // The argument type is checked by full name, in line with the name-based lookup
                // above.
                if (!string.Equals(argumentType.FullName, s_argumentTypeString.FullName, StringComparison.Ordinal))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument must be of type '{s_argumentTypeString}' instead of '{argumentType}'.");
                }

                string argument = Convert.ToString(constructorArgument.Value, CultureInfo.InvariantCulture);

                if (string.IsNullOrEmpty(argument))
                {
                    throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid, because the first constructor argument cannot be null or empty.");
                }

                return argument;
            }

            return null;
        }

        public static TargetFrameworkMoniker GetTargetFrameworkMoniker(this Assembly assembly)
        {
            string targetFramework = assembly.GetTargetFramework()
                    ?? throw new BadImageFormatException("Cannot get the .NET target framework from the specified assembly.", assembly.Location);

            // For example, ".NETFramework,Version=v4.7.2" splits into ".NETFramework" and
            // "Version=v4.7.2". A value with a third part, such as a trailing ",Profile=Client",
            // gives three elements and is rejected below.
            string[] elements = targetFramework.Split(new char[] { ',', }, StringSplitOptions.None);

            if (elements is null || elements.Length != 2)
            {
                throw new CustomAttributeFormatException($"Format of custom attribute '{s_attributeTypeTargetFramework}' is invalid: {targetFramework}");
            }

            return new TargetFrameworkMoniker(elements[0], elements[1]);
        }
    }
}
