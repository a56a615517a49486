/*
 * Wraps a JSON schema map or struct as a Definition and reports when two definitions under one key
 * differ. FromValue checks the value type and drops the $id entry before wrapping.
 * DefinitionMismatchException.ThrowIfNotEqual compares two definitions, converting raw values
 * through FromValue first. When they are unequal, it throws with both schemas in the message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.DynamicSymbols {

	[System.Diagnostics.DebuggerTypeProxy(typeof(Value.ValueDebugView))]
	public class Definition : JsonSchemaValue {

		public Definition(Value schema) : base(schema) { }

		/// <summary>
		/// A definition always reports the shared empty set, so it never carries nested definitions
		/// of its own. The property is sealed so subclasses cannot change that.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public sealed override ReadOnlyDictionary<String, Definition> Definitions => JsonSchemaConstants.EmptyReadOnlyDefinitions;

		internal static Definition FromValue(Value value) {
			value.ThrowIfNull(nameof(value));
			if (value.IsMapOrStruct) {
				// The $id entry is removed from the passed value itself before it is wrapped.
				value.Remove("$id");
				return new Definition(value);
			}
			// Any value that is not a map or struct ends here.
			throw new ArgumentException($"JSON schema value must be of type '{ValueType.Map}' or '{ValueType.Struct}' instead of '{value.Type}'.", nameof(value));
		}

	}

	public class DefinitionMismatchException : Exception {

		public DefinitionMismatchException(String message, String key, Definition first, Definition second, Exception innerException) : base(message, innerException) {
			key.ThrowIfNullOrEmpty(nameof(key));
			Key = key;
			First = first ?? throw new ArgumentNullException(nameof(first));
			Second = second ?? throw new ArgumentNullException(nameof(second));
		}

		public DefinitionMismatchException(String message, String key, Definition first, Definition second) : this(message, key, first, second, null) { }

		public String Key { get; }

		public Definition First { get; }

		public Definition Second { get; }

		/// <summary>
		/// Appends the key and a ToJson(true) rendering of each definition to the base message, one
		/// item per line.
		/// </summary>
		public override String Message => String.Join(Environment.NewLine, base.Message, $"Key: {Key}", $"First: {First.ToJson(true)}", $"Second: {Second.ToJson(true)}");
		
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly IEqualityComparer<Definition> s_definitionComparer = EqualityComparer<Definition>.Default;

		internal static void ThrowIfNotEqual(String message, String key, Definition first, Definition second) {
			message.ThrowIfNullOrEmpty(nameof(message));
			key.ThrowIfNullOrEmpty(nameof(key));
			first.ThrowIfNull(nameof(first));
			second.ThrowIfNull(nameof(second));
			// EqualityComparer<Definition>.Default decides equality, so the result follows
			// whatever Equals Definition provides.
			if (!s_definitionComparer.Equals(first, second)) {
				throw new DefinitionMismatchException(message, key, first, second);
			}
		}

		/// <summary>
		/// Both raw values pass through FromValue, so each must be a map or struct and loses its
		/// $id entry before the comparison.
		/// </summary>
		internal static void ThrowIfNotEqual(String message, String key, Value first, Value second) {
			first.ThrowIfNull(nameof(first));
			second.ThrowIfNull(nameof(second));
			ThrowIfNotEqual(message, key, Definition.FromValue(first), Definition.FromValue(second));
		}

	}

}
