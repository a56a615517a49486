using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Internals.Collections.Generic.Extensions;
using TcHmiSrv.Core.Tools.Resolving.Handlers;
using TcHmiSrv.Core.Tools.Resolving.Resolvers;

namespace TcHmiSrv.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for value objects.
    /// </summary>
    /// <seealso cref="Value"/>.
    public static class ValueExtensions
    {
        /// <summary>
        /// One shared handler built on the default resolver serves every resolve call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly RecursiveResolveHandler<Value> s_valueResolveHandler =
            new RecursiveResolveHandler<Value>(RecursiveValueResolver.DefaultResolver);

        /// <summary>
        /// Each element is made read-only recursively, so nested vectors and maps become read-only
        /// too. A null input returns null.
        /// </summary>
        private static ReadOnlyCollection<Value> ToReadOnlyCollection(Value value)
        {
            if (value == null)
            {
                return null;
            }

            List<Value> elements = new List<Value>(value.Count);
            foreach (Value element in value)
            {
                elements.Add(AsReadOnly(element, recursive: true));
            }

            return elements.AsReadOnly();
        }

        /// <summary>
        /// Keys are copied as they are and values are made read-only recursively. The result is a
        /// plain dictionary, which the caller wraps.
        /// </summary>
        private static IDictionary<string, Value> ToReadOnlyDictionary(Value value)
        {
            if (value == null)
            {
                return null;
            }

            Dictionary<string, Value> elements = new Dictionary<string, Value>(value.Count);
            foreach (KeyValuePair<string, Value> element in value)
            {
                elements.Add(element.Key, AsReadOnly(element.Value, recursive: true));
            }

            return elements;
        }

        /// <summary>
        /// Resolves the value of this element using the specified resolver queue.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="elements">The resolver queue.</param>
        /// <returns>The resolved value.</returns>
        public static Value ResolveBy(this Value value, Queue<string> elements)
        {
            // Passing true makes this overload strict, unlike TryResolveBy, which passes false.
            return s_valueResolveHandler.ReadElements(value, elements, true);
        }

        /// <summary>
        /// Resolves the value of this element using the specified resolver queue.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="path">The resolver path.</param>
        /// <returns>The resolved value.</returns>
        public static Value ResolveBy(this Value value, string path)
        {
            return value.ResolveBy(ResolveHandler.CreateQueue(path));
        }

        /// <summary>
        /// Tries to resolve the value of this element using the specified resolver queue.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="elements">The resolver queue.</param>
        /// <param name="result">The resolved value.</param>
        /// <returns>
        /// true if the value could be completely resolved; otherwise false if the
        /// value could not be completely or not at all resolved.
        /// </returns>
        public static bool TryResolveBy(this Value value, Queue<string> elements, out Value result)
        {
            // Success means the handler used up the whole queue; elements left over mean the
            // resolve stopped early.
            result = s_valueResolveHandler.ReadElements(value, elements, false);
            return elements.IsEmptyCollection();
        }

        /// <summary>
        /// Tries to resolve the value of this element using the specified resolver queue.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="path">The resolver path.</param>
        /// <param name="result">The resolved value.</param>
        /// <returns>
        /// true if the value could be completely resolved; otherwise false if the
        /// value could not be completely or not at all resolved.
        /// </returns>
        public static bool TryResolveBy(this Value value, string path, out Value result)
        {
            return value.TryResolveBy(ResolveHandler.CreateQueue(path), out result);
        }

        /// <summary>
        /// Copies the <see cref="Value"/> to its <see cref="ReadOnlyValue"/> representation.
        /// </summary>
        /// <param name="value">The TwinCAT HMI value.</param>
        /// <param name="recursive">true if the value should be copied recursively; otherwise false for a shallow copy.</param>
        /// <returns>The read-only copy of the TwinCAT HMI value.</returns>
        internal static Value AsReadOnly(this Value value, bool recursive)
        {
            // Builds a ReadOnlyValue of the same type. A null input returns null.
            if (value == null)
            {
                return null;
            }

            ValueType type = value.Type;
            ReadOnlyValue asReadOnly;
            switch (type)
            {
                case ValueType.Null:
                {
                    asReadOnly = new ReadOnlyValue();
                }
                break;
                case ValueType.Bool:
                {
                    asReadOnly = new ReadOnlyValue(value.GetBool());
                }
                break;
                case ValueType.Int32:
                {
                    asReadOnly = new ReadOnlyValue(value.GetInt32());
                }
                break;
                case ValueType.Double:
                {
                    asReadOnly = new ReadOnlyValue(value.GetDouble());
                }
                break;
                case ValueType.String:
                {
                    asReadOnly = new ReadOnlyValue(value.GetString());
                }
                break;
                case ValueType.Vector:
                {
                    // In a shallow copy the collection wraps the original elements, so nested
                    // values stay writable.
                    asReadOnly = new ReadOnlyValue(recursive
                        ? ToReadOnlyCollection(value)
                        : new ReadOnlyCollection<Value>(value));
                }
                break;
                case ValueType.Map:
                case ValueType.Struct:
                {
                    // Map and Struct share this branch, and the type is passed on so the read-only
                    // copy keeps the original kind.
                    asReadOnly = new ReadOnlyValue(new ReadOnlyDictionary<string, Value>(recursive
                        ? ToReadOnlyDictionary(value)
                        : value), type);
                }
                break;
                case ValueType.Binary:
                {
                    asReadOnly = new ReadOnlyValue(value.GetBytes());
                }
                break;
                case ValueType.Int64:
                {
                    asReadOnly = new ReadOnlyValue(value.GetInt64());
                }
                break;
                case ValueType.DateTime:
                {
                    asReadOnly = new ReadOnlyValue(value.GetDateTime());
                }
                break;
                case ValueType.TimeSpan:
                {
                    asReadOnly = new ReadOnlyValue(value.GetTimeSpan());
                }
                break;
                case ValueType.UInt64:
                {
                    asReadOnly = new ReadOnlyValue(value.GetUInt64());
                }
                break;
                case ValueType.UInt32:
                {
                    asReadOnly = new ReadOnlyValue(value.GetUInt32());
                }
                break;
                case ValueType.Event:
                {
                    asReadOnly = new ReadOnlyValue(value.GetEvent());
                }
                break;
                case ValueType.Message:
                {
                    asReadOnly = new ReadOnlyValue(value.GetMessage());
                }
                break;
                case ValueType.Alarm:
                {
                    asReadOnly = new ReadOnlyValue(value.GetAlarm());
                }
                break;
                // Any has no concrete content to copy, so it throws rather than build a value.
                case ValueType.Any:
                {
                    throw new InvalidOperationException($"A value of type '{type}' cannot be converted to a read-only value.");
                }
                default:
                {
                    throw new InvalidOperationException("Unknown value type.");
                }
            }

            return asReadOnly;
        }

        internal static Value AsReadOnly(this Value value)
        {
            return value.AsReadOnly(recursive: false);
        }
    }
}
