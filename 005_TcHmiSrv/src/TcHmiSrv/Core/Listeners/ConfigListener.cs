/*
 * Passes requests that alter the configuration root to application handlers. There are three
 * before-phase events (BeforeChange, BeforeDelete, BeforeRename) and three after-phase events
 * (OnChange, OnDelete, OnRename), and each comes as both an EventHandler and a Task-returning
 * Func. A caller names the event with the synchronous identifier and passes the matching
 * arguments. ExternalCall runs only the sync delegates, and ExternalCallAsync runs only the async
 * ones. Every public accessor keeps its private delegate and the Listener base registration in
 * step. DefaultSettings is overridden to return ConfigListenerSettings.Default.
 */
using System;
using System.Threading.Tasks;
using TcHmiSrv.Core.Events;
using TcHmiSrv.Core.Tools.Settings;
using Internals.Events.Extensions;

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Client requests that change the configuration root are forwarded by this listener.
    /// </summary>
    sealed public class ConfigListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigListener"/> class.
        /// </summary>
        public ConfigListener() : base() { }

        #region Properties

        /// <summary>
        /// Gets the factory default settings for this listener.
        /// </summary>
        protected override Value DefaultSettings => ConfigListenerSettings.Default;

        /// <summary>
        /// Gets the <see cref="ListenerType"/>.
        /// </summary>
        public override ListenerType Type => ListenerType.Config;

        #endregion

        #region IExternalCaller

        /// <summary>
        /// Six identifiers are accepted, and all of them are names of the synchronous events. The
        /// task from InvokeAsync is handed back unawaited, so the caller decides when to wait.
        /// </summary>
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
        {
            // Example: "BeforeRename" with a BeforeRenameEventArgs goes to BeforeRenameAsyncCore.
            // "BeforeRenameAsync", or a null value, has no case and ends in the ArgumentException
            // below.
            switch (value)
            {
                case nameof(BeforeChange):
                    // The cast is evaluated before InvokeAsync runs, so an arguments object of the
                    // wrong type throws InvalidCastException whether or not any async handler is
                    // subscribed.
                    return BeforeChangeAsyncCore.InvokeAsync<ConfigListenerEventArgs.BeforeChangeEventArgs>(this, (ConfigListenerEventArgs.BeforeChangeEventArgs)e);
                case nameof(BeforeDelete):
                    return BeforeDeleteAsyncCore.InvokeAsync<ConfigListenerEventArgs.BeforeDeleteEventArgs>(this, (ConfigListenerEventArgs.BeforeDeleteEventArgs)e);
                case nameof(BeforeRename):
                    return BeforeRenameAsyncCore.InvokeAsync<ConfigListenerEventArgs.BeforeRenameEventArgs>(this, (ConfigListenerEventArgs.BeforeRenameEventArgs)e);
                case nameof(OnChange):
                    return OnChangeAsyncCore.InvokeAsync<ConfigListenerEventArgs.OnChangeEventArgs>(this, (ConfigListenerEventArgs.OnChangeEventArgs)e);
                case nameof(OnDelete):
                    return OnDeleteAsyncCore.InvokeAsync<ConfigListenerEventArgs.OnDeleteEventArgs>(this, (ConfigListenerEventArgs.OnDeleteEventArgs)e);
                case nameof(OnRename):
                    return OnRenameAsyncCore.InvokeAsync<ConfigListenerEventArgs.OnRenameEventArgs>(this, (ConfigListenerEventArgs.OnRenameEventArgs)e);
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        /// <summary>
        /// This is the synchronous counterpart over the same six identifiers. Because it is
        /// implemented explicitly, it is only visible through an IExternalCaller&lt;string&gt;
        /// reference.
        /// </summary>
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(BeforeChange):
                    // ?. skips both the call and the cast when no sync handler exists, so a
                    // mismatched arguments object goes unnoticed then. Otherwise the handlers run
                    // in subscription order, and the first exception stops the rest and reaches
                    // the caller.
                    BeforeChangeCore?.Invoke(this, (ConfigListenerEventArgs.BeforeChangeEventArgs)e);
                    break;
                case nameof(BeforeDelete):
                    BeforeDeleteCore?.Invoke(this, (ConfigListenerEventArgs.BeforeDeleteEventArgs)e);
                    break;
                case nameof(BeforeRename):
                    BeforeRenameCore?.Invoke(this, (ConfigListenerEventArgs.BeforeRenameEventArgs)e);
                    break;
                case nameof(OnChange):
                    OnChangeCore?.Invoke(this, (ConfigListenerEventArgs.OnChangeEventArgs)e);
                    break;
                case nameof(OnDelete):
                    OnDeleteCore?.Invoke(this, (ConfigListenerEventArgs.OnDeleteEventArgs)e);
                    break;
                case nameof(OnRename):
                    OnRenameCore?.Invoke(this, (ConfigListenerEventArgs.OnRenameEventArgs)e);
                    break;
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        #endregion

        #region Events/Delegates

        /// <summary>
        /// These are the sync dispatch delegates, one per identifier. They change only through the
        /// matching public event accessors.
        /// </summary>
        private event EventHandler<ConfigListenerEventArgs.BeforeChangeEventArgs> BeforeChangeCore;
        private event EventHandler<ConfigListenerEventArgs.BeforeDeleteEventArgs> BeforeDeleteCore;
        private event EventHandler<ConfigListenerEventArgs.BeforeRenameEventArgs> BeforeRenameCore;
        private event EventHandler<ConfigListenerEventArgs.OnChangeEventArgs> OnChangeCore;
        private event EventHandler<ConfigListenerEventArgs.OnDeleteEventArgs> OnDeleteCore;
        private event EventHandler<ConfigListenerEventArgs.OnRenameEventArgs> OnRenameCore;
        /// <summary>
        /// The async delegates are kept apart from the sync ones so that each call path invokes
        /// only its own kind of handler.
        /// </summary>
        private event Func<object, ConfigListenerEventArgs.BeforeChangeEventArgs, Task> BeforeChangeAsyncCore;
        private event Func<object, ConfigListenerEventArgs.BeforeDeleteEventArgs, Task> BeforeDeleteAsyncCore;
        private event Func<object, ConfigListenerEventArgs.BeforeRenameEventArgs, Task> BeforeRenameAsyncCore;
        private event Func<object, ConfigListenerEventArgs.OnChangeEventArgs, Task> OnChangeAsyncCore;
        private event Func<object, ConfigListenerEventArgs.OnDeleteEventArgs, Task> OnDeleteAsyncCore;
        private event Func<object, ConfigListenerEventArgs.OnRenameEventArgs, Task> OnRenameAsyncCore;

        /// <summary>
        /// Fires before a component is added to the configuration root.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.BeforeChangeEventArgs> BeforeChange
        {
            // Subscribing first adds to the dispatch delegate and then registers with the base. If
            // Add throws, the handler is taken out and the exception is rethrown unchanged, so a
            // failed subscribe leaves no handler that dispatch could reach.
            add
            {
                BeforeChangeCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeChangeCore -= value;
                    throw;
                }
            }
            // Base Remove is attempted first, but the finally removes the handler from the
            // dispatch delegate whatever Remove does.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeChangeCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires before a component is removed from the configuration root.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.BeforeDeleteEventArgs> BeforeDelete
        {
            // This uses the same rollback on failed registration, here for BeforeDeleteCore.
            add
            {
                BeforeDeleteCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeDeleteCore -= value;
                    throw;
                }
            }
            // The handler leaves BeforeDeleteCore even when base Remove throws.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeDeleteCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires before a component within the configuration root is renamed.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.BeforeRenameEventArgs> BeforeRename
        {
            // BeforeRenameCore gets the same add-then-register order, and the handler is withdrawn
            // if registration fails.
            add
            {
                BeforeRenameCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeRenameCore -= value;
                    throw;
                }
            }
            // The finally guarantees that BeforeRenameCore drops the handler.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeRenameCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component was added to the configuration root.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.OnChangeEventArgs> OnChange
        {
            // Subscribing the same handler twice puts it in OnChangeCore twice, so it runs twice
            // per dispatch. Each -= removes only its last occurrence.
            add
            {
                OnChangeCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnChangeCore -= value;
                    throw;
                }
            }
            // The dispatch delegate is cleaned up in finally, so a throwing base Remove cannot
            // leave the handler callable.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnChangeCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component was removed from the configuration root.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.OnDeleteEventArgs> OnDelete
        {
            // OnDeleteCore gets the handler first and loses it again if Add throws.
            add
            {
                OnDeleteCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnDeleteCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnDeleteCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component within the configuration root was renamed.
        /// </summary>
        public event EventHandler<ConfigListenerEventArgs.OnRenameEventArgs> OnRename
        {
            // OnRenameCore follows the same subscribe-with-rollback pattern.
            add
            {
                OnRenameCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRenameCore -= value;
                    throw;
                }
            }
            // The handler leaves OnRenameCore whether or not base Remove succeeds.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnRenameCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires before a component is added to the configuration root.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.BeforeChangeEventArgs, Task> BeforeChangeAsync
        {
            // The async accessors repeat the pattern. A handler added here is only reached through
            // ExternalCallAsync, under the identifier "BeforeChange".
            add
            {
                BeforeChangeAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeChangeAsyncCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeChangeAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires before a component is removed from the configuration root.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.BeforeDeleteEventArgs, Task> BeforeDeleteAsync
        {
            // The handler joins BeforeDeleteAsyncCore and is undone if base registration throws.
            add
            {
                BeforeDeleteAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeDeleteAsyncCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeDeleteAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires before a component within the configuration root is renamed.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.BeforeRenameEventArgs, Task> BeforeRenameAsync
        {
            // BeforeRenameAsyncCore is rolled back on a failed Add.
            add
            {
                BeforeRenameAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    BeforeRenameAsyncCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    BeforeRenameAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component was added to the configuration root.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.OnChangeEventArgs, Task> OnChangeAsync
        {
            // An OnChangeAsync handler is dispatched under the identifier "OnChange", not
            // "OnChangeAsync".
            add
            {
                OnChangeAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnChangeAsyncCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnChangeAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component was removed from the configuration root.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.OnDeleteEventArgs, Task> OnDeleteAsync
        {
            // OnDeleteAsyncCore keeps the handler only if base registration succeeds.
            add
            {
                OnDeleteAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnDeleteAsyncCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnDeleteAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires after a component within the configuration root was renamed.
        /// </summary>
        public event Func<object, ConfigListenerEventArgs.OnRenameEventArgs, Task> OnRenameAsync
        {
            // Registration failure removes the handler from OnRenameAsyncCore again.
            add
            {
                OnRenameAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRenameAsyncCore -= value;
                    throw;
                }
            }
            // The finally makes sure OnRenameAsyncCore no longer holds the handler after this
            // accessor returns or throws.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnRenameAsyncCore -= value;
                }
            }
        }

        #endregion
    }
}
