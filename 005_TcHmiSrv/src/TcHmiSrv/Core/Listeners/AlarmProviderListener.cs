/*
 * Exposes alarm-provider notifications as two synchronous and two Task-returning events, and
 * dispatches external calls to them by event name. Each public event keeps its handlers in a
 * private backing event and also passes them to the base Listener's Add or Remove, keeping both
 * lists in step even when that base call throws. ExternalCall reaches only the synchronous backing
 * events and ExternalCallAsync only the asynchronous ones, so a handler fires only for the
 * matching call style. An identifier other than the two event names throws ArgumentException.
 */
namespace TcHmiSrv.Core.Listeners
{
    using Events;
    using Internals.Events.Extensions;
    using System;
    using System.Threading.Tasks;
    using AlarmProviderListenerEventArgs;

    public sealed class AlarmProviderListener : Listener, IExternalCaller<string>, IAsyncExternalCaller<string>
    {
        #region Constructors

        public AlarmProviderListener()
        {
        }

        #endregion

        #region Properties

        public override ListenerType Type => ListenerType.Alarm;

        #endregion

        #region Methods

        /// <summary>
        /// Identifiers are the public event names produced by nameof, so "OnConfirm" selects the
        /// confirm handlers; e must be of the matching EventArgs type or the cast throws
        /// InvalidCastException.
        /// </summary>
        Task IAsyncExternalCaller<string>.ExternalCallAsync(string value, EventArgs e) => value switch
        {
            nameof(OnConfirm) => OnConfirmAsyncCore.InvokeAsync(this, (OnConfirmEventArgs)e),
            nameof(OnInitialListEvents) => OnInitialListEventsAsyncCore.InvokeAsync(this, (OnInitialListEventsEventArgs)e),
            _ => throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value)),
        };

        /// <summary>
        /// Synchronous counterpart of the async dispatch; with no subscribed handler the
        /// null-conditional call does nothing and the case simply ends.
        /// </summary>
        void IExternalCaller<string>.ExternalCall(string value, EventArgs e)
        {
            switch (value)
            {
                case nameof(OnConfirm):
                    OnConfirmCore?.Invoke(this, (OnConfirmEventArgs)e);
                    break;
                case nameof(OnInitialListEvents):
                    OnInitialListEventsCore?.Invoke(this, (OnInitialListEventsEventArgs)e);
                    break;
                default:
                    throw new ArgumentException("The specified identifier is unknown: " + value, nameof(value));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Private backing events hold the handlers so this class can raise them; the public events
        /// only add registration with the base around them.
        /// </summary>
        private event EventHandler<OnConfirmEventArgs>? OnConfirmCore;

        private event EventHandler<OnInitialListEventsEventArgs>? OnInitialListEventsCore;

        private event Func<object, OnConfirmEventArgs, Task>? OnConfirmAsyncCore;

        private event Func<object, OnInitialListEventsEventArgs, Task>? OnInitialListEventsAsyncCore;

        public event EventHandler<OnConfirmEventArgs>? OnConfirm
        {
            add
            {
                // The handler is attached before the base registration so that, if Add throws, the
                // catch can detach it again and rethrow, leaving neither list holding it.
                OnConfirmCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnConfirmCore -= value;
                    throw;
                }
            }
            remove
            {
                try
                {
                    // The finally detaches the handler locally even when the base Remove throws,
                    // so this class can no longer raise it.
                    Remove(value);
                }
                finally
                {
                    OnConfirmCore -= value;
                }
            }
        }

        /// <summary>
        /// Follows the same attach-then-register and unregister-then-detach order as OnConfirm.
        /// </summary>
        public event EventHandler<OnInitialListEventsEventArgs>? OnInitialListEvents
        {
            add
            {
                OnInitialListEventsCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnInitialListEventsCore -= value;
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
                    OnInitialListEventsCore -= value;
                }
            }
        }

        /// <summary>
        /// Task-returning variant; this class raises its handlers only from ExternalCallAsync.
        /// </summary>
        public event Func<object, OnConfirmEventArgs, Task>? OnConfirmAsync
        {
            add
            {
                OnConfirmAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnConfirmAsyncCore -= value;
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
                    OnConfirmAsyncCore -= value;
                }
            }
        }

        public event Func<object, OnInitialListEventsEventArgs, Task>? OnInitialListEventsAsync
        {
            add
            {
                OnInitialListEventsAsyncCore += value;
                try
                {
                    Add(value);
                }
                catch
                {
                    OnInitialListEventsAsyncCore -= value;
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
                    OnInitialListEventsAsyncCore -= value;
                }
            }
        }

        #endregion
    }
}
