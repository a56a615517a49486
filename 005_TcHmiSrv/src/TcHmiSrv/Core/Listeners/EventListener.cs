/*
 * Passes event-related client requests (subscribe, unsubscribe, incoming events and event listing)
 * to application handlers. A caller selects one of four synchronous event names and supplies the
 * matching arguments. ExternalCall runs only the EventHandler delegates, and ExternalCallAsync
 * runs only the Task-returning ones. Each public accessor updates its private dispatch delegate
 * together with the Listener base registration, and it rolls back or cleans up so the two stay
 * consistent.
 */
using System;
using System.Threading.Tasks;
using TcHmiSrv.Core.Events;
using Internals.Events.Extensions;

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Client requests for adding or removing events and client requests for sending events are forwarded by this listener.
    /// </summary>
    sealed public class EventListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventListener"/> class.
        /// </summary>
        public EventListener() : base() { }

        /// <summary>
        /// Gets the <see cref="ListenerType"/>.
        /// </summary>
        public override ListenerType Type => ListenerType.Event;

        #region IExternalCaller

        /// <summary>
        /// There are four accepted identifiers, each the name of a synchronous event. The
        /// InvokeAsync task of the chosen async delegate is returned without being awaited here.
        /// </summary>
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
        {
            // Example: "OnReceive" with an OnReceiveEventArgs goes to OnReceiveAsyncCore.
            // "OnReceiveAsync" throws ArgumentException. An OnChangeEventArgs under "OnReceive"
            // fails the cast before InvokeAsync is called.
            switch (value)
            {
                case nameof(OnChange):
                    return OnChangeAsyncCore.InvokeAsync<EventListenerEventArgs.OnChangeEventArgs>(this, (EventListenerEventArgs.OnChangeEventArgs)e);
                case nameof(OnRemoveEvent):
                    return OnRemoveEventAsyncCore.InvokeAsync<EventListenerEventArgs.OnRemoveEventEventArgs>(this, (EventListenerEventArgs.OnRemoveEventEventArgs)e);
                case nameof(OnReceive):
                    return OnReceiveAsyncCore.InvokeAsync<EventListenerEventArgs.OnReceiveEventArgs>(this, (EventListenerEventArgs.OnReceiveEventArgs)e);
                case nameof(OnListEvents):
                    return OnListEventsAsyncCore.InvokeAsync<EventListenerEventArgs.OnListEventsEventArgs>(this, (EventListenerEventArgs.OnListEventsEventArgs)e);
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        /// <summary>
        /// This is the sync counterpart, reachable only through an IExternalCaller&lt;string&gt;
        /// reference because it is implemented explicitly.
        /// </summary>
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(OnChange):
                    // With no sync subscriber, ?. skips the call and also the cast. With
                    // subscribers, they run in order on the calling thread, and an exception from
                    // one stops those after it.
                    OnChangeCore?.Invoke(this, (EventListenerEventArgs.OnChangeEventArgs)e);
                    break;
                case nameof(OnRemoveEvent):
                    OnRemoveEventCore?.Invoke(this, (EventListenerEventArgs.OnRemoveEventEventArgs)e);
                    break;
                case nameof(OnReceive):
                    OnReceiveCore?.Invoke(this, (EventListenerEventArgs.OnReceiveEventArgs)e);
                    break;
                case nameof(OnListEvents):
                    OnListEventsCore?.Invoke(this, (EventListenerEventArgs.OnListEventsEventArgs)e);
                    break;
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        #endregion

        #region Events/Delegates

        /// <summary>
        /// These are the sync dispatch delegates, one per identifier. Only the public accessors
        /// below alter them.
        /// </summary>
        private event EventHandler<EventListenerEventArgs.OnChangeEventArgs> OnChangeCore;
        private event EventHandler<EventListenerEventArgs.OnRemoveEventEventArgs> OnRemoveEventCore;
        private event EventHandler<EventListenerEventArgs.OnReceiveEventArgs> OnReceiveCore;
        private event EventHandler<EventListenerEventArgs.OnListEventsEventArgs> OnListEventsCore;
        /// <summary>
        /// These async delegates are read only by ExternalCallAsync.
        /// </summary>
        private event Func<object, EventListenerEventArgs.OnChangeEventArgs, Task> OnChangeAsyncCore;
        private event Func<object, EventListenerEventArgs.OnRemoveEventEventArgs, Task> OnRemoveEventAsyncCore;
        private event Func<object, EventListenerEventArgs.OnReceiveEventArgs, Task> OnReceiveAsyncCore;
        private event Func<object, EventListenerEventArgs.OnListEventsEventArgs, Task> OnListEventsAsyncCore;

        /// <summary>
        /// Fires, when Subscribe is called.
        /// </summary>
        public event EventHandler<EventListenerEventArgs.OnChangeEventArgs> OnChange
        {
            // The handler is added to OnChangeCore before base registration. A throwing Add
            // removes it again and rethrows the original exception.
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
            // The finally ensures OnChangeCore drops the handler even if base Remove fails.
            // Removing an unknown handler changes nothing.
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
        /// Fires, when Unsubscribe is called.
        /// </summary>
        public event EventHandler<EventListenerEventArgs.OnRemoveEventEventArgs> OnRemoveEvent
        {
            // OnRemoveEventCore is updated first and restored if Add throws.
            add
            {
                OnRemoveEventCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRemoveEventCore -= value;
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
                    OnRemoveEventCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires, when an event arrives on the listener.
        /// </summary>
        public event EventHandler<EventListenerEventArgs.OnReceiveEventArgs> OnReceive
        {
            // The same rollback protects OnReceiveCore from keeping a handler whose registration
            // failed.
            add
            {
                OnReceiveCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnReceiveCore -= value;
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
                    OnReceiveCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires, when ListEvents is called.
        /// </summary>
        public event EventHandler<EventListenerEventArgs.OnListEventsEventArgs> OnListEvents
        {
            // OnListEventsCore keeps the handler only when base Add succeeds.
            add
            {
                OnListEventsCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnListEventsCore -= value;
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
                    OnListEventsCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires, when Subscribe is called.
        /// </summary>
        public event Func<object, EventListenerEventArgs.OnChangeEventArgs, Task> OnChangeAsync
        {
            // An async handler added here is dispatched under the identifier "OnChange" by
            // ExternalCallAsync only.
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
        /// Fires, when Unsubscribe is called.
        /// </summary>
        public event Func<object, EventListenerEventArgs.OnRemoveEventEventArgs, Task> OnRemoveEventAsync
        {
            // OnRemoveEventAsyncCore follows the subscribe-with-rollback pattern.
            add
            {
                OnRemoveEventAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRemoveEventAsyncCore -= value;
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
                    OnRemoveEventAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires, when an event arrives on the listener.
        /// </summary>
        public event Func<object, EventListenerEventArgs.OnReceiveEventArgs, Task> OnReceiveAsync
        {
            // A failed base registration leaves OnReceiveAsyncCore as it was.
            add
            {
                OnReceiveAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnReceiveAsyncCore -= value;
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
                    OnReceiveAsyncCore -= value;
                }
            }
        }

        /// <summary>
        /// Fires, when ListEvents is called.
        /// </summary>
        public event Func<object, EventListenerEventArgs.OnListEventsEventArgs, Task> OnListEventsAsync
        {
            // The handler joins OnListEventsAsyncCore and is withdrawn if Add throws.
            add
            {
                OnListEventsAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnListEventsAsyncCore -= value;
                    throw;
                }
            }
            // OnListEventsAsyncCore loses the handler in finally, whatever base Remove does.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnListEventsAsyncCore -= value;
                }
            }
        }

        #endregion
    }
}
