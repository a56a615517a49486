/*
 * Pairs an ErrorValue with a text that is read back through a NonNullable<string> conversion, and
 * supports deep and shallow copies plus value equality. The == operator, Equals and GetHashCode
 * all use the same two values, Result and Text, so equal pairs hash alike.
 */
namespace TcHmiSrv.Core
{
    using Duplication;
    using Internals.Functions;
    using Internals.Reference;
    using System;
    using System.Diagnostics;

    internal class ResultPair : ICopyable<ResultPair>, IEquatable<ResultPair>
    {
        #region Field members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<string> _text = new DefaultNonNullable<string>(string.Empty);

        #endregion

        #region Constructors

        public ResultPair(ErrorValue result)
        {
            Result = result;
        }

        public ResultPair(ErrorValue result, string text) : this(result)
        {
            Text = text;
        }

        #endregion

        #region Properties

        public ErrorValue Result { get; set; }

        public string Text
        {
            get => (string)(NonNullable<string>)_text;
            set => _text.Value = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// string.Copy gives the copy a separate string instance with the same characters.
        /// </summary>
        public ResultPair DeepCopy() => new ResultPair(Result, string.Copy(Text));

        /// <summary>
        /// The copy gets its own _text holder, so setting Text on the copy leaves the original
        /// unchanged.
        /// </summary>
        public ResultPair ShallowCopy()
        {
            var copy = (ResultPair)MemberwiseClone();
            copy._text = new DefaultNonNullable<string>(string.Empty) { Value = _text.Value };
            return copy;
        }

        /// <summary>
        /// Delegates to the == operator so both equality paths agree.
        /// </summary>
        public bool Equals(ResultPair? other) => this == other;

        public override bool Equals(object? obj) => Equals(obj as ResultPair);

        /// <summary>
        /// Hashes the same Result and Text that == compares.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.Default.GenerateRecursive(new object[] { Result, Text });

        #endregion

        #region Operators

        public static bool operator ==(ResultPair? current, ResultPair? other)
        {
            if (current is null)
            {
                return other is null;
            }

            if (other is null)
            {
                return false;
            }

            // The exact runtime types must match, so a subclass instance never equals a plain
            // ResultPair with the same fields; Text is compared ordinally, so "Ok" and "ok"
            // differ.
            return current.GetType() == other.GetType()
                && current.Result == other.Result
                && string.Equals(current.Text, other.Text, StringComparison.Ordinal);
        }

        public static bool operator !=(ResultPair? current, ResultPair? other) => !(current == other);

        #endregion
    }
}
