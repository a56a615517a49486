namespace Internals.Coding.Casing
{
	/// <summary>
	/// Specifies the casing of a code element.
	/// </summary>
	internal enum CodeCase
	{
		/// <summary>
		/// A code element that does not contain interpunctions between the words and starts a word with an uppercase letter.
		/// </summary>
		PascalCase = 0,

		/// <summary>
		/// A code element that does not contain interpunctions between the words. The first word starts with a lowercase letter,
		/// further words start with an uppercase letter.
		/// </summary>
		CamelCase = 1,

		/// <summary>
		/// A code element that does not contain uppercase letters and starts a word after an underscore.
		/// </summary>
		SnakeCase = 2,

		/// <summary>
		/// A code element that contains neither uppercase letters nor interpunctions, so that it is camel case and snake case at once.
		/// </summary>
		CamelSnakeCase = 3
	}
}
