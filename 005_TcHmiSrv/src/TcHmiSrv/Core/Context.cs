using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using TcHmiSrv.Core.Duplication;
using Internals.Functions;
using Internals.Reference;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// Represents the request context.
    /// </summary>
    public class Context
        : ICopyable<Context> // ICopyable<Context>, IDeepCopyable<Context>, IShallowCopyable<Context>, IEquatable<Context>
    {
        #region Fields

        /// <summary>
        /// Holds the value for the domain property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _domain = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the session for this context. Its getter and setter delegate to this holder.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CreatedNonNullable<Session, Session> _session
            = new CreatedNonNullable<Session, Session>();

        #endregion // Fields

        #region Constructors

        public Context()
        {}

        #endregion

        #region External

        /// <summary>
        /// Gets an informationt about the request type.
        /// the source of the request.
        /// </summary>
        public RequestType RequestType { get; set; } = RequestType.ReadWrite;

        /// <summary>
        /// Gets the session of this context.
        /// </summary>
        public Session Session
        {
            get => _session.Value;
            set => _session.Value = value;
        }

        /// <summary>
        /// Holds the domain.
        /// </summary>
        [return: NotNullIfNotNull(nameof(_domain))]
        public string Domain
        {
            get => _domain;
            set => _domain.Value = value;
        }

        #endregion // External

        #region Internal

        /// <summary>
        /// Gets or sets an internal identifier.
        /// </summary>
        public uint Hash { get; set; }

        /// <summary>
        /// Gets or sets an internal identifier.
        /// </summary>
        public uint SubscriptionId { get; set; }

        #endregion // Internal

        #region Operators

        /// <summary>
        /// Determines whether the specified <see cref="Context"/> instances are considered equal.
        /// </summary>
        /// <param name="current">The <see cref="Context"/> to compare.</param>
        /// <param name="other">The <see cref="Context"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(Context? current, Context? other)
        {
            if (current is null)
                return other is null;

            if (other is null)
                return false;

            // Session is compared with its own default equality.
            return current.GetType() == other.GetType()
                   && current.Hash == other.Hash
                   && current.SubscriptionId == other.SubscriptionId
                   && current.RequestType == other.RequestType
                   && String.Equals(current.Domain, other.Domain, StringComparison.Ordinal)
                   && EqualityComparer<Session>.Default.Equals(current.Session, other.Session)
                ;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Context"/> instances are considered
        /// unequal.
        /// </summary>
        /// <param name="current">The <see cref="Context"/> to compare.</param>
        /// <param name="other">The <see cref="Context"/> to compare.</param>
        /// <returns>
        /// <see langword="false"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="true"/>.
        /// </returns>
        public static bool operator !=(Context current, Context other)
            => !(current == other);

        #endregion

        #region IObject

        public override int GetHashCode()
            => HashCodeHelper.Default.GenerateRecursive(
                Hash,
                SubscriptionId,
                RequestType,
                Domain,
                Session
            );

        #endregion

        #region ICopyable

        /// <summary>
        /// Copies the session deeply and duplicates the domain string, so the copy can change
        /// independently.
        /// </summary>
        public Context DeepCopy()
            => new Context
               {
                   Session = Session?.DeepCopy(),
                   Domain = String.Copy(Domain),
                   Hash = Hash,
                   SubscriptionId = SubscriptionId,
                   RequestType = RequestType,
               };

        /// <summary>
        /// The copy refers to the same Session object, but the session and domain get their own
        /// holders, so setting either on the copy leaves this instance unchanged.
        /// </summary>
        public Context ShallowCopy()
        {
            var copy = this.MemberwiseClone() as Context;
            copy._domain = new DefaultNonNullable<string>(String.Empty) { Value = _domain.Value };
            copy._session = new CreatedNonNullable<Session, Session>(_session.Value);
            return copy;
        }

        #endregion

        #region IEquatable

        public bool Equals(Context other)
            => this == other;

        /// <summary>
        /// Any object that is not a Context, including null, yields false.
        /// </summary>
        public override bool Equals(object obj)
            => Equals(obj as Context);

        #endregion

    }
}
