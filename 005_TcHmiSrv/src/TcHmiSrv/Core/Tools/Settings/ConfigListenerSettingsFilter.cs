using System;
using System.Collections.Generic;

namespace TcHmiSrv.Core.Tools.Settings
{
    /// <summary>
    /// Settings of a filter for a config listener.
    /// </summary>
    public sealed class ConfigListenerSettingsFilter
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigListenerSettingsFilter"/> class.
        /// </summary>
        public ConfigListenerSettingsFilter(ConfigChangeType flags, IEnumerable<string> paths)
        {
            Flags = flags;
            // The paths are copied into a new list, so later changes to the source sequence do not
            // reach the filter; a null sequence throws.
            Paths = new List<string>(paths ?? throw new ArgumentNullException(nameof(paths)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigListenerSettingsFilter"/> class.
        /// </summary>
        public ConfigListenerSettingsFilter() : this(ConfigChangeType.All, new string[]{ "*" })
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the flags
        /// </summary>
        public ConfigChangeType Flags { get; set; }
        /// <summary>
        /// Gets the path filter.
        /// </summary>
        public List<string> Paths { get; }
        #endregion
    }
}
