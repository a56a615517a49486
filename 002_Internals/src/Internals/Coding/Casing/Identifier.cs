using System;

namespace Internals.Coding.Casing
{
	/// <summary>
	/// Represents a valid identifier name.
	/// A valid identifier consists of letters and underscores and has at least one letter.
	/// Underscores are only allowed when the name contains no uppercase letter.
	/// </summary>
	internal sealed class Identifier
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Identifier"/> class.
		/// </summary>
		/// <param name="name"> A <see cref="string"/> that represents a valid identifier name. </param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="name"/> is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown when <paramref name="name"/> is an empty string
		/// or doesn't have at least a single lowercase or uppercase letter.
		/// </exception>
		/// <exception cref="FormatException"> Thrown when <paramref name="name"/> has an invalid format. </exception>
		public Identifier(string name)
		{
			// Null and empty names are rejected before the character scan, so name[0] below is
			// always valid.
			name.ThrowIfNullOrEmpty(nameof(name));
			var hasLetter = false;

			foreach (var character in name)
			{
				// Any character other than a letter or underscore fails; digits are therefore not
				// allowed.
				if (char.IsLetter(character))
					hasLetter = true;
				else if (!character.Equals('_'))
					ThrowFormatException(name);
			}

			if (!hasLetter)
				throw new ArgumentException("The specified name must contain at least one letter.", nameof(name));

			// The case is decided from the first character, then from the presence of uppercase
			// letters and underscores.
			var first = name[0];

			if (char.IsUpper(first))
			{
				// Mixing uppercase letters and underscores is not a supported style, so "Foo_bar"
				// fails.
				if (name.Contains('_'))
					ThrowFormatException(name);
				Case = CodeCase.PascalCase;
			}
			else if (Contains(name, char.IsUpper))
			{
				if (name.Contains('_'))
					ThrowFormatException(name);
				Case = CodeCase.CamelCase;
			}
			else
			{
				// Lowercase names without underscores, e.g. "value", fit both camel and snake
				// case.
				Case = name.Contains('_') ? CodeCase.SnakeCase : CodeCase.CamelSnakeCase;
			}
			Name = name;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="CodeCase"/> of the current identifier.
		/// </summary>
		/// <value> One of the members of <see cref="CodeCase"/> by which the name is currently formatted. </value>
		public CodeCase Case { get; }

		/// <summary>
		/// Gets the name of the current identifier.
		/// </summary>
		/// <value> A valid identifier name. </value>
		public string Name { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Throws the <see cref="FormatException"/>.
		/// </summary>
		/// <param name="name"> The <see cref="string"/> that raised the exception. </param>
		/// <exception cref="FormatException"> Thrown always. </exception>
		private static void ThrowFormatException(string name)
		{
			throw new FormatException(
				string.IsNullOrEmpty(name)
					? "The name of the identifier is in an invalid format."
					: $"The name of the identifier is in an invalid format: {name}"
			);
		}

		/// <summary>
		/// Gets a value indicating whether a specified <see cref="string"/> contains at least one
		/// character evaluated to <see langword="true"/> by a specified predicate function.
		/// </summary>
		/// <param name="value"> The <see cref="string"/> to search for. </param>
		/// <param name="evaluator">
		/// A predicate function to test each character of the <see cref="string"/>.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if there's at least one character evaluated to <see langword="true"/>
		/// by <paramref name="evaluator"/>; otherwise, <see langword="false"/>.
		/// </returns>
		private static bool Contains(string value, Func<char, bool> evaluator)
		{
			// An empty or null string yields false before the predicate is checked for null.
			if (!string.IsNullOrEmpty(value))
			{
				evaluator.ThrowIfNull(nameof(evaluator));

				foreach (var character in value)
				{
					if (evaluator(character))
						return true;
				}
			}
			return false;
		}

		#endregion
	}
}
