/*
 * Turns the Filters list into the Value sent as config listener settings. The result is a vector
 * with one map per filter, each holding integer "flags" and a "paths" vector. The Value is rebuilt
 * on every read of Settings, so changes to Filters show up at the next conversion. Default
 * supplies a single filter built by the parameterless filter constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace TcHmiSrv.Core.Tools.Settings
{
    /// <summary>
    /// Settings for the config listener.
    /// </summary>
    public sealed class ConfigListenerSettings : ListenerSettings
    {
        #region Properties
        /// <summary>
        /// List of filters to be applied for the config listener.
        /// </summary>
        public List<ConfigListenerSettingsFilter> Filters { get; } = new List<ConfigListenerSettingsFilter>();

        /// <summary>
        /// Gets the settings value created from the current instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected override Value Settings
        {
            get
            {
                Value settings = new Value { Type = ValueType.Vector };
                foreach (ConfigListenerSettingsFilter filter in Filters)
                {
                    // Null entries in Filters are skipped and contribute no map.
                    if (filter is not null)
                    {
                        // The ConfigChangeType flags are stored as their integer value.
                        Value filterValue = new Value
                        {
                            { "flags", Convert.ToInt32(filter.Flags, CultureInfo.InvariantCulture) }
                        };

                        Value pathsValue = new Value { Type = ValueType.Vector };
                        foreach (string path in filter.Paths)
                        {
                            // Null and empty paths are dropped. For example, Paths {"a", "", null}
                            // yields ["a"], and a filter whose paths are all empty still adds a
                            // map with an empty paths vector.
                            if (!string.IsNullOrEmpty(path))
                            {
                                pathsValue.Add(path);
                            }
                        }

                        filterValue.Add("paths", pathsValue);
                        settings.Add(filterValue);
                    }
                }

                return settings;
            }
        }
        #endregion

        #region Instance
        /// <summary>
        /// Gets the default settings of the config listener.
        /// </summary>
        public static ConfigListenerSettings Default
        {
            get
            {
                // Each read of Default builds a new instance, so callers can change its filters
                // without affecting other users.
                ConfigListenerSettings settings = new ConfigListenerSettings();
                ConfigListenerSettingsFilter filter = new ConfigListenerSettingsFilter();
                settings.Filters.Add(filter);
                return settings;
            }
        }
        #endregion
    }
}
