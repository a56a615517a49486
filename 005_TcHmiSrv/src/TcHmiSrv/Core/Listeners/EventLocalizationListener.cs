/*
 * Passes localized-event requests to application handlers through a single identifier,
 * "OnRequest". ExternalCall invokes the sync delegate and ExternalCallAsync the async one. Each
 * public accessor keeps its private delegate and the Listener base registration consistent.
 */
using System;
using System.Threading.Tasks;
using TcHmiSrv.Core.Events;
using Internals.Events.Extensions;

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Client requests for localized events are forwarded by this listener.
    /// </summary>
    sealed public class EventLocalizationListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventLocalizationListener"/> class.
        /// </summary>
        public EventLocalizationListener() : base() { }

        /// <summary>
        /// Gets the <see cref="ListenerType"/>.
        /// </summary>
        public override ListenerType Type => ListenerType.EventLocalization;

        #region IExternalCaller

        /// <summary>
        /// "OnRequest" is the only identifier accepted, and any other value throws. The cast of e
        /// is evaluated before InvokeAsync, so a wrong argument type always throws
        /// InvalidCastException.
        /// </summary>
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(OnRequest):
                    return OnRequestAsyncCore.InvokeAsync<EventLocalizationListenerEventArgs.OnRequestEventArgs>(this, (EventLocalizationListenerEventArgs.OnRequestEventArgs)e);
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        /// <summary>
        /// When there is no sync subscriber, ?. skips both the call and the cast. Otherwise the
        /// handlers run in subscription order, and the first exception stops the rest.
        /// </summary>
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(OnRequest):
                    OnRequestCore?.Invoke(this, (EventLocalizationListenerEventArgs.OnRequestEventArgs)e);
                    break;
                default:
                    throw new ArgumentException($"The specified identifier is unknown: {value}", nameof(value));
            }
        }

        #endregion

        #region Events/Delegates

        /// <summary>
        /// These are the dispatch delegates for the two call paths, and they change only through
        /// the accessors below.
        /// </summary>
        private event EventHandler<EventLocalizationListenerEventArgs.OnRequestEventArgs> OnRequestCore;
        private event Func<object, EventLocalizationListenerEventArgs.OnRequestEventArgs, Task> OnRequestAsyncCore;

        /// <summary>
        /// Event to handle all subscriptions or unsubscriptions for localized events.
        /// </summary>
        public event EventHandler<EventLocalizationListenerEventArgs.OnRequestEventArgs> OnRequest
        {
            // The handler joins OnRequestCore first, and it is removed and the exception rethrown
            // if base Add fails.
            add
            {
                OnRequestCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRequestCore -= value;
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
                    OnRequestCore -= value;
                }
            }
        }

        /// <summary>
        /// Event to handle all subscriptions or unsubscriptions for localized events.
        /// </summary>
        public event Func<object, EventLocalizationListenerEventArgs.OnRequestEventArgs, Task> OnRequestAsync
        {
            add
            {
                OnRequestAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnRequestAsyncCore -= value;
                    throw;
                }
            }
            // The finally guarantees OnRequestAsyncCore drops the handler even when base Remove
            // throws.
            remove
            {
                try
                {
                    Remove(value);
                }
                finally
                {
                    OnRequestAsyncCore -= value;
                }
            }
        }

        #endregion
    }
}
