/*
 * Passes login and logout requests to handlers the application supplies. A caller names the
 * request with the name of the synchronous event ("OnLogin" or "OnLogout") and passes the matching
 * arguments object. ExternalCall runs only the sync delegates, and ExternalCallAsync runs only the
 * async ones. Each public event accessor keeps its private dispatch delegate and the Listener base
 * registration in step.
 */
using System;
using System.Threading.Tasks;
using TcHmiSrv.Core.Events;
using Internals.Events.Extensions;

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Login and logout requests are forwarded by this listener. In this way applications can define the authentication mechanism themselves.
    /// </summary>
    sealed public class AuthListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthListener"/> class.
        /// </summary>
        public AuthListener() : base() { }

        /// <summary>
        /// Gets the <see cref="ListenerType"/>.
        /// </summary>
        public override ListenerType Type => ListenerType.Auth;

        #region IExternalCaller

        /// <summary>
        /// This method only recognises the names of the synchronous events. It returns the task
        /// from InvokeAsync on the matching async delegate as it is and does no awaiting of its
        /// own.
        /// </summary>
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
        {
            switch (value)
            {
                // Example: "OnLogin" with an OnLoginEventArgs goes to OnLoginAsyncCore.
                // "OnLoginAsync" falls to the default case and throws ArgumentException. An
                // OnLogoutEventArgs under "OnLogin" fails the cast with InvalidCastException
                // before InvokeAsync is called.
                case nameof(OnLogin):
                    return OnLoginAsyncCore.InvokeAsync<AuthListenerEventArgs.OnLoginEventArgs>(this, (AuthListenerEventArgs.OnLoginEventArgs)e);
                case nameof(OnLogout):
                    return OnLogoutAsyncCore.InvokeAsync<AuthListenerEventArgs.OnLogoutEventArgs>(this, (AuthListenerEventArgs.OnLogoutEventArgs)e);
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be reached through an
        /// IExternalCaller&lt;string&gt; reference. The handlers run on the calling thread.
        /// </summary>
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(OnLogin):
                    // The ?. skips the whole call when there is no sync subscriber, and that
                    // includes the cast. So a mismatched argument type only throws here if a
                    // handler exists. When there are several handlers, they run in subscription
                    // order, and the first exception stops the rest.
                    OnLoginCore?.Invoke(this, (AuthListenerEventArgs.OnLoginEventArgs)e);
                    break;
                case nameof(OnLogout):
                    OnLogoutCore?.Invoke(this, (AuthListenerEventArgs.OnLogoutEventArgs)e);
                    break;
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        #endregion

        #region Events/Delegates

        /// <summary>
        /// These backing delegates are read by the two dispatch methods. They change only through
        /// the public accessors below.
        /// </summary>
        private event EventHandler<AuthListenerEventArgs.OnLoginEventArgs> OnLoginCore;
        private event EventHandler<AuthListenerEventArgs.OnLogoutEventArgs> OnLogoutCore;
        private event Func<object, AuthListenerEventArgs.OnLoginEventArgs, Task> OnLoginAsyncCore;
        private event Func<object, AuthListenerEventArgs.OnLogoutEventArgs, Task> OnLogoutAsyncCore;

        /// <summary>
        /// Event to handle all login requests.
        /// </summary>
        public event EventHandler<AuthListenerEventArgs.OnLoginEventArgs> OnLogin
        {
            // The handler joins the dispatch delegate before base registration. If Add throws, the
            // handler is removed again and the exception is rethrown with its stack intact, so a
            // failed subscribe leaves nothing to dispatch to.
            add
            {
                OnLoginCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnLoginCore -= value;
                    throw;
                }
            }
            // The finally takes the handler out of the dispatch delegate even if base Remove
            // throws. Removing a handler that was never added leaves the delegate unchanged.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnLoginCore -= value;
                }
            }
        }

        /// <summary>
        /// Event to handle all logout requests.
        /// </summary>
        public event EventHandler<AuthListenerEventArgs.OnLogoutEventArgs> OnLogout
        {
            add
            {
                OnLogoutCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnLogoutCore -= value;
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
                    OnLogoutCore -= value;
                }
            }
        }

        /// <summary>
        /// Event to handle all login requests asynchronously.
        /// </summary>
        public event Func<object, AuthListenerEventArgs.OnLoginEventArgs, Task> OnLoginAsync
        {
            add
            {
                OnLoginAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnLoginAsyncCore -= value;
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
                    OnLoginAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Event to handle all logout requests asynchronously.
        /// </summary>
        public event Func<object, AuthListenerEventArgs.OnLogoutEventArgs, Task> OnLogoutAsync
        {
            add
            {
                OnLogoutAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnLogoutAsyncCore -= value;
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
                    OnLogoutAsyncCore -= value;
                }
            }
        }

        #endregion
    }
}
