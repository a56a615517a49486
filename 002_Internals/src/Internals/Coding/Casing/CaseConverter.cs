using System;

namespace Internals.Coding.Casing
{
	/// <summary>
	/// Provides methods for case conversion of code identifiers.
	/// </summary>
	internal static class CaseConverter
	{
		#region Methods

		/// <summary>
		/// Converts a specified <see cref="CodeCase.PascalCase"/> or <see cref="CodeCase.CamelCase"/>
		/// identifier name to <see cref="CodeCase.SnakeCase"/> case.
		/// </summary>
		/// <param name="name"> The <see cref="CodeCase.PascalCase"/> or <see cref="CodeCase.CamelCase"/> identifier name to convert. </param>
		/// <returns> The converted identifier name in <see cref="CodeCase.SnakeCase"/> case. </returns>
		private static string PascalCamelCaseToSnakeCase(string name)
		{
			// Null and empty names are returned unchanged, so callers get back exactly what they
			// passed.
			if (string.IsNullOrEmpty(name))
				return name;

			string converted = null;

			foreach (char character in name)
			{
				// Each uppercase letter becomes an underscore plus its lowercase form, e.g.
				// "fooBar" gives "foo_bar".
				object current = char.IsUpper(character)
					? $"_{char.ToLower(character)}"
					: character;

				// Building by concatenation keeps the result null only when no character was seen,
				// which the empty check above already rules out.
				converted = string.IsNullOrEmpty(converted)
					? System.Convert.ToString(current)
					: $"{converted}{current}";
			}
			return converted;
		}

		/// <summary>
		/// Converts a specified <see cref="CodeCase.SnakeCase"/> or <see cref="CodeCase.CamelSnakeCase"/>
		/// identifier name to <see cref="CodeCase.PascalCase"/> or <see cref="CodeCase.CamelCase"/> case.
		/// </summary>
		/// <param name="name"> The <see cref="CodeCase.SnakeCase"/> or <see cref="CodeCase.CamelSnakeCase"/> identifier name to convert. </param>
		/// <param name="conversion"> The <see cref="CodeCase"/> to convert to. </param>
		/// <returns> The converted identifier name in <paramref name="conversion"/> case. </returns>
		private static string SnakeCaseToPascalCamel(string name, CodeCase conversion)
		{
			if (string.IsNullOrEmpty(name))
				return name;

			// Only the first letter is touched, uppercased for PascalCase; leading underscores
			// before it are kept here and then dropped by the loop below.
			for (int index = 0, length = name.Length; index < length; index++)
			{
				var character = name[index];

				if (char.IsLetter(character))
				{
					name = $"{(conversion == CodeCase.PascalCase ? char.ToUpper(character) : character)}{name.Substring(index + 1)}";
					break;
				}
			}

			var first = false;
			string converted = null;

			// Every underscore is dropped and the letter after it uppercased, e.g. "my_value"
			// gives "myValue" or "MyValue".
			foreach (var character in name)
			{
				if (character.Equals('_'))
				{
					// Consecutive underscores keep the flag set, so "a__b" still gives "aB".
					first = true; continue;
				}

				var current = first
					? char.ToUpper(character)
					: character;

				converted = string.IsNullOrEmpty(converted)
					? System.Convert.ToString(current)
					: $"{converted}{current}";

				first = false;
			}
			// Returns null if the name held only underscores, though Identifier already requires a
			// letter.
			return converted;
		}

		/// <summary>
		/// Converts a specified <see cref="Identifier"/> to a specified <see cref="CodeCase"/>.
		/// </summary>
		/// <param name="identifier"> The <see cref="Identifier"/> to convert. </param>
		/// <param name="conversion"> The <see cref="CodeCase"/> to convert to. </param>
		/// <returns> The <see cref="Identifier.Name"/> converted to <paramref name="conversion"/> case. </returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="identifier"/> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown when <paramref name="conversion"/> equals <see cref="CodeCase.CamelSnakeCase"/>
		/// or when the specified <see cref="CodeCase"/> is unknown.
		/// </exception>
		private static string Convert(Identifier identifier, CodeCase conversion)
		{
			identifier.ThrowIfNull(nameof(identifier));

			// CamelSnakeCase is rejected as a target because a name in it would have to carry no
			// case markers at all.
			if (conversion == CodeCase.CamelSnakeCase)
				throw new ArgumentException($"Cannot convert to specified case: {conversion}", nameof(conversion));

			var name = identifier.Name;

			if (string.IsNullOrEmpty(name))
				return name;

			// Same source and target case returns the name untouched.
			if (identifier.Case == conversion)
				return name;

			switch (identifier.Case)
			{
				case CodeCase.PascalCase:
					switch (conversion)
					{
						case CodeCase.CamelCase:
							return $"{char.ToLower(name[0])}{name.Substring(1)}";
						case CodeCase.SnakeCase:
							// The first character is lowered separately so no underscore is put in
							// front of it, e.g. "FooBar" gives "foo_bar".
							return $"{char.ToLower(name[0])}{PascalCamelCaseToSnakeCase(name.Substring(1))}";
						default:
							throw new ArgumentException("The specified case is unknown.", nameof(conversion));
					}

				case CodeCase.CamelCase:
					switch (conversion)
					{
						case CodeCase.PascalCase:
							return $"{char.ToUpper(name[0])}{name.Substring(1)}";
						case CodeCase.SnakeCase:
							// The first character is already lowercase in camel case, so it is
							// copied as is.
							return $"{name[0]}{PascalCamelCaseToSnakeCase(name.Substring(1))}";
						default:
							throw new ArgumentException("The specified case is unknown.", nameof(conversion));
					}

				case CodeCase.SnakeCase:
					switch (conversion)
					{
						case CodeCase.PascalCase:
						case CodeCase.CamelCase:
							return SnakeCaseToPascalCamel(name, conversion);
						default:
							throw new ArgumentException("The specified case is unknown.", nameof(conversion));
					}

				// A name with neither uppercase letters nor underscores is already valid camel and
				// snake case; only PascalCase needs a change.
				case CodeCase.CamelSnakeCase:
					switch (conversion)
					{
						case CodeCase.PascalCase:
							return $"{char.ToUpper(name[0])}{name.Substring(1)}";
						case CodeCase.CamelCase:
						case CodeCase.SnakeCase:
							return name;
						default:
							throw new ArgumentException("The specified case is unknown.", nameof(conversion));
					}

				default:
					// Reporting against identifier here because its Case, not the target, is
					// unrecognised.
					throw new ArgumentException("The specified case is unknown.", nameof(identifier));
			}
		}

		/// <summary>
		/// Converts a specified identifier name to a specified <see cref="CodeCase"/>.
		/// </summary>
		/// <param name="name"> The identifier name to convert. </param>
		/// <param name="conversion"> The <see cref="CodeCase"/> to convert to. </param>
		/// <returns> The <paramref name="name"/> converted to <paramref name="conversion"/> case. </returns>
		public static string Convert(string name, CodeCase conversion) => Convert(new Identifier(name), conversion);

		#endregion
	}
}
