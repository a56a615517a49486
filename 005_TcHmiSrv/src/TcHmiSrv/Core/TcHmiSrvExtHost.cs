/*
 * Presents one host object under the multi, async, async-debug, async-timeout and steady-clock
 * host interfaces by forwarding every member to it unchanged. The same instance is stored twice:
 * as the multi host for properties and debug and timeout calls, and as the async host for
 * localization, listener, configuration, event, message and command calls. Debug and timeout
 * members cast that instance at each call, so a host without those interfaces is accepted by the
 * constructor and fails only when such a member is used.
 */
namespace TcHmiSrv.Core
{
    using Listeners;
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    internal class TcHmiSrvExtHost : ITcHmiSrvExtMultiHost, ITcHmiSrvExtAsyncHost, ITcHmiSrvExtAsyncDebugHost, ITcHmiSrvExtAsyncTimeoutHost, ITcHmiSrvExtSteadyClockHost
    {
        #region Field members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITcHmiSrvExtMultiHost _host;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITcHmiSrvExtAsyncHost _asyncHost;

        #endregion

        #region Constructors

        /// <summary>
        /// The multi host must be implicitly convertible to the async host interface, since the
        /// second assignment uses no cast.
        /// </summary>
        public TcHmiSrvExtHost(ITcHmiSrvExtMultiHost host)
        {
            // A null host throws ArgumentNullException before either field is set.
            _host = host ?? throw new ArgumentNullException(nameof(host));
            // Same object as _host, held under the async interface for the async-host members
            // below.
            _asyncHost = host;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only here; debug configuration is switched on through EnableDebugConfiguration.
        /// </summary>
        public bool DebugConfigurationEnabled => _host.DebugConfigurationEnabled;

        /// <summary>
        /// Both get and set go straight to the host; no value is cached in this object.
        /// </summary>
        public TimeSpan RequestTimeout
        {
            get => _host.RequestTimeout;
            set => _host.RequestTimeout = value;
        }

        public TimeSpan RemoteRequestTimeoutInterval
        {
            get => _host.RemoteRequestTimeoutInterval;
            set => _host.RemoteRequestTimeoutInterval = value;
        }

        /// <summary>
        /// Each read asks the host again, so successive reads follow the host's steady clock.
        /// </summary>
        public DateTime SteadyNow => _host.SteadyNow;

        #endregion

        #region Methods

        /// <summary>
        /// Localize and TryLocalize, like every async-host member below, forward their arguments
        /// unchanged to the same host.
        /// </summary>
        public string Localize(Context context, ILocalizable localizable) => _asyncHost.Localize(context, localizable);

        public string TryLocalize(Context context, ILocalizable localizable) => _asyncHost.TryLocalize(context, localizable);

        /// <summary>
        /// The four RegisterListener overloads differ only by an optional domain and settings
        /// value, each passed through as given.
        /// </summary>
        public ErrorValue RegisterListener(Context context, IListener handler) => _asyncHost.RegisterListener(context, handler);

        public ErrorValue RegisterListener(Context context, string domain, IListener handler) => _asyncHost.RegisterListener(context, domain, handler);

        public ErrorValue RegisterListener(Context context, IListener handler, Value settings) => _asyncHost.RegisterListener(context, handler, settings);

        public ErrorValue RegisterListener(Context context, string domain, IListener handler, Value settings) => _asyncHost.RegisterListener(context, domain, handler, settings);

        public void UnregisterListener(Context context, IListener handler) => _asyncHost.UnregisterListener(context, handler);

        /// <summary>
        /// Returns the host's ErrorValue as is; this class neither checks nor converts it.
        /// </summary>
        public ErrorValue NotifyListener(Context context, AlarmChangeType type, Alarm alarm) => _asyncHost.NotifyListener(context, type, alarm);

        /// <summary>
        /// Configuration access is by path; RenameConfigValue takes the old and new paths in that
        /// order.
        /// </summary>
        public Value GetConfigValue(Context context, string path) => _asyncHost.GetConfigValue(context, path);

        public ErrorValue ReplaceConfigValue(Context context, string path, Value value) => _asyncHost.ReplaceConfigValue(context, path, value);

        public ErrorValue RenameConfigValue(Context context, string oldPath, string newPath) => _asyncHost.RenameConfigValue(context, oldPath, newPath);

        public ErrorValue DeleteConfigValue(Context context, string path) => _asyncHost.DeleteConfigValue(context, path);

        public ErrorValue RemoveTemporaryEvent(Context context, Event e) => _asyncHost.RemoveTemporaryEvent(context, e);

        public void ResetTemporaryEvents(Context context) => _asyncHost.ResetTemporaryEvents(context);

        public void SetFriendlyName(Context context, string name) => _asyncHost.SetFriendlyName(context, name);

        /// <summary>
        /// Message and event sends come in overloads with and without an EventLifetime, each in a
        /// synchronous and a Task-returning form.
        /// </summary>
        public ErrorValue Send(Context context, Message message) => _asyncHost.Send(context, message);

        public Task<ErrorValue> SendAsync(Context context, Message message) => _asyncHost.SendAsync(context, message);

        /// <summary>
        /// The event is passed by reference so changes the host makes to it reach the caller.
        /// </summary>
        public ErrorValue Send(Context context, ref Event e) => _asyncHost.Send(context, ref e);

        /// <summary>
        /// Async methods cannot take ref parameters, so the host returns the possibly updated event
        /// in the tuple together with the error.
        /// </summary>
        public Task<(ErrorValue, Event)> SendAsync(Context context, Event e) => _asyncHost.SendAsync(context, e);

        public ErrorValue Send(Context context, Message message, EventLifetime lifetime) => _asyncHost.Send(context, message, lifetime);

        public Task<ErrorValue> SendAsync(Context context, Message message, EventLifetime lifetime) => _asyncHost.SendAsync(context, message, lifetime);

        public ErrorValue Send(Context context, ref Event e, EventLifetime lifetime) => _asyncHost.Send(context, ref e, lifetime);

        public Task<(ErrorValue, Event)> SendAsync(Context context, Event e, EventLifetime lifetime) => _asyncHost.SendAsync(context, e, lifetime);

        /// <summary>
        /// Context and the command group are passed by reference so the host's changes flow back to
        /// the caller's variables.
        /// </summary>
        public ErrorValue Execute(ref Context context, ref CommandGroup commands) => _asyncHost.Execute(ref context, ref commands);

        /// <summary>
        /// Task-returning form of Execute; the updated context and commands come back in the result
        /// tuple instead of through ref.
        /// </summary>
        public Task<(ErrorValue, Context, CommandGroup)> ExecuteAsync(Context context, CommandGroup commands) => _asyncHost.ExecuteAsync(context, commands);

        public ErrorValue Execute(ref Context context, ref Command command) => _asyncHost.Execute(ref context, ref command);

        public Task<(ErrorValue, Context, Command)> ExecuteAsync(Context context, Command command) => _asyncHost.ExecuteAsync(context, command);

        public Task<string> LocalizeAsync(Context context, ILocalizable localizable) => _asyncHost.LocalizeAsync(context, localizable);

        public Task<string> TryLocalizeAsync(Context context, ILocalizable localizable) => _asyncHost.TryLocalizeAsync(context, localizable);

        public Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler) => _asyncHost.RegisterListenerAsync(context, handler);

        public Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler) => _asyncHost.RegisterListenerAsync(context, domain, handler);

        public Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler, Value settings) => _asyncHost.RegisterListenerAsync(context, handler, settings);

        public Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler, Value settings) => _asyncHost.RegisterListenerAsync(context, domain, handler, settings);

        /// <summary>
        /// Unregistering returns only a Task, with no ErrorValue, matching the void synchronous
        /// UnregisterListener.
        /// </summary>
        public Task UnregisterListenerAsync(Context context, IListener handler) => _asyncHost.UnregisterListenerAsync(context, handler);

        public Task<ErrorValue> NotifyListenerAsync(Context context, AlarmChangeType type, Alarm alarm) => _asyncHost.NotifyListenerAsync(context, type, alarm);

        public Task<Value> GetConfigValueAsync(Context context, string path) => _asyncHost.GetConfigValueAsync(context, path);

        public Task<ErrorValue> ReplaceConfigValueAsync(Context context, string path, Value value) => _asyncHost.ReplaceConfigValueAsync(context, path, value);

        public Task<ErrorValue> RenameConfigValueAsync(Context context, string oldPath, string newPath) => _asyncHost.RenameConfigValueAsync(context, oldPath, newPath);

        public Task<ErrorValue> DeleteConfigValueAsync(Context context, string path) => _asyncHost.DeleteConfigValueAsync(context, path);

        public Task<ErrorValue> RemoveTemporaryEventAsync(Context context, Event e) => _asyncHost.RemoveTemporaryEventAsync(context, e);

        public Task ResetTemporaryEventsAsync(Context context) => _asyncHost.ResetTemporaryEventsAsync(context);

        public Task SetFriendlyNameAsync(Context context, string name) => _asyncHost.SetFriendlyNameAsync(context, name);

        /// <summary>
        /// Called on the multi host directly, unlike the WaitForDebugger members that cast it
        /// first.
        /// </summary>
        public void EnableDebugConfiguration() => _host.EnableDebugConfiguration();

        /// <summary>
        /// The cast to ITcHmiSrvExtAsyncDebugHost runs on every call and throws
        /// InvalidCastException if the host lacks that interface.
        /// </summary>
        public Task<bool> WaitForDebuggerAsync(bool signalBreakpoint, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebuggerAsync(signalBreakpoint, cancellationToken);

        public bool WaitForDebugger(bool signalBreakpoint, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebugger(signalBreakpoint, cancellationToken);

        public Task<bool> WaitForDebuggerAsync(bool signalBreakpoint) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebuggerAsync(signalBreakpoint);

        /// <summary>
        /// Overloads cover each combination of signalBreakpoint and cancellation token, all
        /// forwarded without defaults filled in here.
        /// </summary>
        public bool WaitForDebugger(bool signalBreakpoint) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebugger(signalBreakpoint);

        public Task<bool> WaitForDebuggerAsync(CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebuggerAsync(cancellationToken);

        public bool WaitForDebugger(CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebugger(cancellationToken);

        public Task<bool> WaitForDebuggerAsync() => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebuggerAsync();

        public bool WaitForDebugger() => ((ITcHmiSrvExtAsyncDebugHost)_host).WaitForDebugger();

        /// <summary>
        /// Timeout members cast the host to ITcHmiSrvExtAsyncTimeoutHost on every call, with the
        /// same failure if it lacks that interface.
        /// </summary>
        public Task<TimeSpan> GetRemoteRequestTimeoutAsync(CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).GetRemoteRequestTimeoutAsync(cancellationToken);

        public Task<TimeSpan> GetRemoteRequestTimeoutAsync() => ((ITcHmiSrvExtAsyncTimeoutHost)_host).GetRemoteRequestTimeoutAsync();

        public TimeSpan GetRemoteRequestTimeout(CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).GetRemoteRequestTimeout(cancellationToken);

        public TimeSpan GetRemoteRequestTimeout() => ((ITcHmiSrvExtAsyncTimeoutHost)_host).GetRemoteRequestTimeout();

        /// <summary>
        /// The millisecond overloads pass the int as is; no conversion to TimeSpan happens in this
        /// class.
        /// </summary>
        public Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeoutAsync(millisecondsTimeout, cancellationToken);

        public Task SetRemoteRequestTimeoutAsync(int millisecondsTimeout) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeoutAsync(millisecondsTimeout);

        public void SetRemoteRequestTimeout(int millisecondsTimeout, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeout(millisecondsTimeout, cancellationToken);

        public void SetRemoteRequestTimeout(int millisecondsTimeout) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeout(millisecondsTimeout);

        /// <summary>
        /// TimeSpan overloads mirror the millisecond ones, with and without a cancellation token,
        /// in both synchronous and Task forms.
        /// </summary>
        public Task SetRemoteRequestTimeoutAsync(TimeSpan timeout, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeoutAsync(timeout, cancellationToken);

        public Task SetRemoteRequestTimeoutAsync(TimeSpan timeout) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeoutAsync(timeout);

        public void SetRemoteRequestTimeout(TimeSpan timeout, CancellationToken cancellationToken) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeout(timeout, cancellationToken);

        public void SetRemoteRequestTimeout(TimeSpan timeout) => ((ITcHmiSrvExtAsyncTimeoutHost)_host).SetRemoteRequestTimeout(timeout);

        #endregion
    }
}
