using System.Diagnostics;

namespace TcHmiSrv.Core.Tools.Settings
{
    /// <summary>
    /// Settings of a listener.
    /// </summary>
    public abstract class ListenerSettings
    {
        #region Properties
        /// <summary>
        /// Gets the settings value created from the current instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected abstract Value Settings { get; }
        #endregion
        #region Operator
        /// <summary>
        /// Performs an implicit conversion from <see cref="ListenerSettings"/> to <see cref="Value"/>.
        /// </summary>
        /// <param name="value">The <see cref="ListenerSettings"/> instance.</param>
        /// <returns>
        /// An instance of <see cref="Value"/>.
        /// </returns>
        public static implicit operator Value(ListenerSettings value) => value?.ToValue();
        #endregion

        #region Methods
        /// <summary>
        /// Returns the <see cref="Value"/> instance that represents the current instance of <see cref="ListenerSettings"/>.
        /// </summary>
        /// <returns>
        /// Returns the <see cref="Value"/> instance that represents the current instance of <see cref="ListenerSettings"/>.
        /// </returns>
        public Value ToValue() => Settings;
        #endregion
    }
}
