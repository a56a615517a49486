/*
 * Declares host operations: sending messages and events, executing commands or command groups,
 * localizing, registering and notifying listeners, editing config values, managing temporary
 * events and setting a friendly name. Every operation has a synchronous method and a
 * Task-returning Async twin. Most report an ErrorValue; where the synchronous form takes ref
 * parameters, the async form takes them by value and returns the updated values in a tuple.
 */
using System.Threading.Tasks;

using TcHmiSrv.Core.Listeners;

// MARK: Using Directives

namespace TcHmiSrv.Core
{
    public interface ITcHmiSrvExtAsyncHost
    {
        // MARK: Methods
        ErrorValue Send(Context context, Message message);

        Task<ErrorValue> SendAsync(Context context, Message message);

        /// <summary>
        /// The event is passed by ref, so the callee can hand a changed Event back into the
        /// caller's variable.
        /// </summary>
        ErrorValue Send(Context context, ref Event e);

        /// <summary>
        /// The possibly updated event comes back as the e element of the tuple, next to the result
        /// code.
        /// </summary>
        Task<(ErrorValue result, Event e)> SendAsync(Context context, Event e);

        /// <summary>
        /// Same as the two-argument send but with an explicit EventLifetime.
        /// </summary>
        ErrorValue Send(Context context, Message message, EventLifetime lifetime);

        Task<ErrorValue> SendAsync(Context context, Message message, EventLifetime lifetime);

        ErrorValue Send(Context context, ref Event e, EventLifetime lifetime);

        Task<(ErrorValue result, Event e)> SendAsync(Context context, Event e, EventLifetime lifetime);

        /// <summary>
        /// Context and command group are both ref, so either may be replaced; the async form
        /// returns both in its tuple.
        /// </summary>
        ErrorValue Execute(ref Context context, ref CommandGroup commands);

        Task<(ErrorValue result, Context context, CommandGroup commands)> ExecuteAsync(Context context, CommandGroup commands);

        ErrorValue Execute(ref Context context, ref Command command);

        Task<(ErrorValue result, Context context, Command command)> ExecuteAsync(Context context, Command command);

        string Localize(Context context, ILocalizable localizable);

        Task<string> LocalizeAsync(Context context, ILocalizable localizable);

        string TryLocalize(Context context, ILocalizable localizable);

        Task<string> TryLocalizeAsync(Context context, ILocalizable localizable);

        /// <summary>
        /// Four overloads cover an optional domain string and optional settings Value.
        /// </summary>
        ErrorValue RegisterListener(Context context, IListener handler);

        Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler);

        ErrorValue RegisterListener(Context context, string domain, IListener handler);

        Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler);

        ErrorValue RegisterListener(Context context, IListener handler, Value settings);

        Task<ErrorValue> RegisterListenerAsync(Context context, IListener handler, Value settings);

        ErrorValue RegisterListener(Context context, string domain, IListener handler, Value settings);

        Task<ErrorValue> RegisterListenerAsync(Context context, string domain, IListener handler, Value settings);

        /// <summary>
        /// Unregistering reports no ErrorValue in either form.
        /// </summary>
        void UnregisterListener(Context context, IListener handler);

        Task UnregisterListenerAsync(Context context, IListener handler);

        ErrorValue NotifyListener(Context context, AlarmChangeType type, Alarm alarm);

        Task<ErrorValue> NotifyListenerAsync(Context context, AlarmChangeType type, Alarm alarm);

        /// <summary>
        /// Config access by path string; rename takes both the old and the new path.
        /// </summary>
        Value GetConfigValue(Context context, string path);

        Task<Value> GetConfigValueAsync(Context context, string path);

        ErrorValue ReplaceConfigValue(Context context, string path, Value value);

        Task<ErrorValue> ReplaceConfigValueAsync(Context context, string path, Value value);

        ErrorValue RenameConfigValue(Context context, string oldPath, string newPath);

        Task<ErrorValue> RenameConfigValueAsync(Context context, string oldPath, string newPath);

        ErrorValue DeleteConfigValue(Context context, string path);

        Task<ErrorValue> DeleteConfigValueAsync(Context context, string path);

        ErrorValue RemoveTemporaryEvent(Context context, Event e);

        Task<ErrorValue> RemoveTemporaryEventAsync(Context context, Event e);

        void ResetTemporaryEvents(Context context);

        Task ResetTemporaryEventsAsync(Context context);

        void SetFriendlyName(Context context, string name);

        Task SetFriendlyNameAsync(Context context, string name);
    }
}
