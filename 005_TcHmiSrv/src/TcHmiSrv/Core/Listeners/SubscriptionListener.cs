using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using TcHmiSrv.Core.Events;
using Internals.Events.Extensions;
using TcHmiSrv.Core.Listeners.SubscriptionListenerEventArgs;

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Subscribtion Listener.
    /// </summary>
    public sealed class SubscriptionListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        #region Events
        /// <summary>
        /// The server dispatches by the string identifier, so each case string must match the event
        /// name exactly; an unknown identifier throws rather than being ignored.
        /// </summary>
        [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types", Justification = "IExternalCaller is explicitly implemented to reduce the visibility of EventArgs. All subscribers must be aware.")]
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e) => value switch
        {
            "OnSubscribe" => OnSubscribeAsyncCore.InvokeAsync(this, (OnSubscribeEventArgs)e),
            "OnUnsubscribe" => OnUnsubscribeAsyncCore.InvokeAsync(this, (OnUnsubscribeEventArgs)e),
            _ => throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value)),
        };

        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                // The null-conditional call means a dispatch with no synchronous subscriber does
                // nothing.
                case "OnSubscribe": OnSubscribeCore?.Invoke(this, (OnSubscribeEventArgs)e); break;
                case "OnUnsubscribe": OnUnsubscribeCore?.Invoke(this, (OnUnsubscribeEventArgs)e); break;
                default: throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        /// <summary>
        /// This event is fired after a subscription was successfully established.
        /// </summary>
        public event EventHandler<OnSubscribeEventArgs> OnSubscribe
        {
            add
            {
                // The handler is attached locally first; if registering it with the base listener
                // fails, it is detached again so the local list and the base registration never
                // disagree.
                OnSubscribeCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnSubscribeCore -= value;
                    throw;
                }
            }

            remove
            {
                try
                {
                    // Removal from the base listener runs first, and the finally block detaches
                    // the local handler even if that removal throws, so a failing unregister never
                    // leaves a handler that keeps firing.
                    Remove(value);
                }
                finally
                {
                    OnSubscribeCore -= value;
                }
            }
        }

        /// <summary>
        /// This event is fired after an existing subscription has been cancelled.
        /// </summary>
        public event EventHandler<OnUnsubscribeEventArgs> OnUnsubscribe
        {
            add
            {
                // Same attach-then-register order as OnSubscribe; a failed Add rolls back the
                // local attachment and rethrows.
                OnUnsubscribeCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnUnsubscribeCore -= value;
                    throw;
                }
            }

            remove
            {
                try
                {
                    // The local handler is always detached, even when Remove throws.
                    Remove(value);
                }
                finally
                {
                    OnUnsubscribeCore -= value;
                }
            }
        }

        /// <summary>
        /// This event is fired after a subscription was successfully established.
        /// </summary>
        public event Func<object?, OnSubscribeEventArgs, Task> OnSubscribeAsync
        {
            add
            {
                // Async handlers are kept in their own event so ExternalCallAsync can await them;
                // a failed Add rolls back the attachment.
                OnSubscribeAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnSubscribeAsyncCore -= value;
                    throw;
                }
            }

            remove
            {
                try
                {
                    // The finally block guarantees the async handler is detached whatever Remove
                    // does.
                    Remove(value);
                }
                finally
                {
                    OnSubscribeAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// This event is fired after an existing subscription has been cancelled.
        /// </summary>
        public event Func<object?, OnUnsubscribeEventArgs, Task> OnUnsubscribeAsync
        {
            add
            {
                // A failed Add rolls back the local async handler before the exception propagates.
                OnUnsubscribeAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnUnsubscribeAsyncCore -= value;
                    throw;
                }
            }

            remove
            {
                try
                {
                    // Detaching happens in finally, so the async handler is gone even if Remove
                    // fails.
                    Remove(value);
                }
                finally
                {
                    OnUnsubscribeAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// This event is fired after a subscription was successfully established.
        /// </summary>
        private event EventHandler<OnSubscribeEventArgs>? OnSubscribeCore;

        /// <summary>
        /// This event is fired after an existing subscription has been cancelled.
        /// </summary>
        private event EventHandler<OnUnsubscribeEventArgs>? OnUnsubscribeCore;

        /// <summary>
        /// This event is fired after a subscription was successfully established.
        /// </summary>
        private event Func<object?, OnSubscribeEventArgs, Task>? OnSubscribeAsyncCore;

        /// <summary>
        /// This event is fired after an existing subscription has been cancelled.
        /// </summary>
        private event Func<object?, OnUnsubscribeEventArgs, Task>? OnUnsubscribeAsyncCore;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionListener"/> class.
        /// </summary>
        public SubscriptionListener()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the provider.
        /// </summary>
        public override ListenerType Type => ListenerType.Subscription;
        #endregion
    }
}
