/*
 * Holds a session's id, user, locale, socket id and endpoint info, with deep and shallow copies
 * and value equality. The three strings live in holder objects, and both copy methods give the
 * copy holders of its own. Equality and GetHashCode both read the strings through their getters,
 * so they see the same normalized Locale.
 */
namespace TcHmiSrv.Core
{
    using Duplication;
    using Internals.Functions;
    using Internals.Reference;
    using System;
    using System.Diagnostics;

    public class Session : ICopyable<Session>, IEquatable<Session>
    {
        #region Field members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<string> _id = new DefaultNonNullable<string>(string.Empty);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<string> _locale = new DefaultNonNullable<string>(string.Empty);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultNonNullable<string> _user = new DefaultNonNullable<string>(string.Empty);

        #endregion

        #region Constructors

        public Session()
        {
        }

        #endregion

        #region Properties

        public string Id
        {
            get => (string)(NonNullable<string>)_id;
            set => _id.Value = value;
        }

        public string User
        {
            get => (string)(NonNullable<string>)_user;
            set => _user.Value = value;
        }

        /// <summary>
        /// An unset or empty locale reads as "en"; for example, after Locale = "" the getter
        /// returns "en", and that session equals one whose Locale was set to "en".
        /// </summary>
        public string Locale
        {
            get
            {
                var locale = (string)(NonNullable<string>)_locale;
                return string.IsNullOrEmpty(locale) ? "en" : locale;
            }
            set => _locale.Value = value;
        }

        public uint SocketId { get; set; }

        public EndpointInfo EndpointInfo { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies Locale through its getter, so a source with an empty locale yields a copy that
        /// stores "en"; EndpointInfo is assigned as is.
        /// </summary>
        public Session DeepCopy() => new Session
        {
            Id = string.Copy(Id),
            Locale = string.Copy(Locale),
            User = string.Copy(User),
            SocketId = SocketId,
            EndpointInfo = EndpointInfo,
        };

        /// <summary>
        /// The three strings get their own holders, so a setter on either one leaves the other
        /// unchanged.
        /// </summary>
        public Session ShallowCopy()
        {
            var copy = (Session)MemberwiseClone();
            copy._id = new DefaultNonNullable<string>(string.Empty) { Value = _id.Value };
            copy._locale = new DefaultNonNullable<string>(string.Empty) { Value = _locale.Value };
            copy._user = new DefaultNonNullable<string>(string.Empty) { Value = _user.Value };
            return copy;
        }

        /// <summary>
        /// Delegates to == so both equality paths agree.
        /// </summary>
        public bool Equals(Session? other) => this == other;

        public override bool Equals(object? obj) => Equals(obj as Session);

        /// <summary>
        /// Hashes the same five values that == compares, reading Locale after its "en" fallback.
        /// </summary>
        public override int GetHashCode() => HashCodeHelper.Default.GenerateRecursive(new object[] { SocketId, EndpointInfo, Id, User, Locale });

        #endregion

        #region Operators

        public static bool operator ==(Session? current, Session? other)
        {
            if (current is null)
            {
                return other is null;
            }

            if (other is null)
            {
                return false;
            }

            // Runtime types must match exactly; SocketId and EndpointInfo are compared first, then
            // the three strings ordinally, so case differences in id, user or locale make sessions
            // unequal.
            return current.GetType() == other.GetType()
                && current.SocketId == other.SocketId
                && current.EndpointInfo == other.EndpointInfo
                && string.Equals(current.Id, other.Id, StringComparison.Ordinal)
                && string.Equals(current.User, other.User, StringComparison.Ordinal)
                && string.Equals(current.Locale, other.Locale, StringComparison.Ordinal);
        }

        public static bool operator !=(Session? current, Session? other) => !(current == other);

        #endregion
    }
}
