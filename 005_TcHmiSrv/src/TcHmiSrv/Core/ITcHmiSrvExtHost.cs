namespace TcHmiSrv.Core
{
	using System;
	using TcHmiSrv.Core.Listeners;

	/// <summary>
	/// Provides the interface to TwinCAT HMI Server functionalities.
	/// </summary>
	[Obsolete("ITcHmiSrvExtHost is obsolete. Use ITcHmiSrvExtAsyncHost instead.")]
	public interface ITcHmiSrvExtHost
	{
		/// <summary>Sends a message to the Log Service.</summary>
		/// <param name="context">Context of message sender.</param>
		/// <param name="message">Message to send.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Send(ref Context context, Message message);

		/// <summary>Sends an event to the Event Service.</summary>
		/// <param name="context">Context of event sender.</param>
		/// <param name="e">Event to send.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Send(ref Context context, Event e);

		/// <summary>Sends a message to the Log Service.</summary>
		/// <param name="context">Context of message sender.</param>
		/// <param name="message">Message to send.</param>
		/// <param name="lifetime">The lifetime of the event</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Send(ref Context context, Message message, EventLifetime lifetime);

		/// <summary>Sends an event to the Event Service.</summary>
		/// <param name="context">Context of event sender.</param>
		/// <param name="e">Event to send.</param>
		/// <param name="lifetime">The lifetime of the event</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Send(ref Context context, Event e, EventLifetime lifetime);

		/// <summary>Executes a command group.</summary>
		/// <param name="context">Context of commands.</param>
		/// <param name="commands">Commands to execute.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Execute(ref Context context, CommandGroup commands);

		/// <summary>Executes a command.</summary>
		/// <param name="context">Context of command.</param>
		/// <param name="command">Command to execute.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue Execute(ref Context context, Command command);

		/// <summary>Localizes the ILocalizable in the current context.</summary>
		/// <param name="context">Context of Localizable.</param>
		/// <param name="localizable">ILocalizable to Localize.</param>
		/// <returns>Localized Value.</returns>
		string Localize(Context context, ILocalizable localizable);

		/// <summary>Registers an event listener.</summary>
		/// <param name="context">Context of listener.</param>
		/// <param name="handler">Event Handler.</param>
		void RegisterListener(Context context, IListener handler);

		/// <summary>Registers an event listener with settings.</summary>
		/// <param name="context">Context of listener.</param>
		/// <param name="handler">Event Handler.</param>
		/// <param name="settings">Event parameters to listen for.</param>
		void RegisterListener(Context context, IListener handler, Value settings);

		/// <summary>Unregisters an event listener.</summary>
		/// <param name="context">Context of listener.</param>
		/// <param name="handler">Event Handler.</param>
		void UnregisterListener(Context context, IListener handler);

		/// <summary>Notify all registered alarm listeners about an alarm change.</summary>
		/// <param name="context">Context of listener.</param>
		/// <param name="type">The type of the change.</param>
		/// <param name="alarm">The alarm object containing the change information.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue NotifyListener(Context context, AlarmChangeType type, Alarm alarm);

		/// <summary>Gets a value from the config.</summary>
		/// <param name="context">The context of call.</param>
		/// <param name="path">The path of value to get.</param>
		/// <returns>Value. If path invalid => Value.Null.</returns>
		Value GetConfigValue(Context context, string path);

		/// <summary>Sets a value in the config. Exiting children are deleted. Missing parent objects/arrays are created depending on path.</summary>
		/// <remarks>
		/// <para>
		/// This method is obsolete and will be removed! Use <see cref="ITcHmiSrvExtAsyncHost.ReplaceConfigValue"/> instead.
		/// </para>
		/// <para>
		/// If any child of the provided path exists, this method will fail!!!
		/// </para>
		/// <para>
		/// Out of comparison to <see cref="ReplaceConfigValue"/> this method does not overrides existing values and will fail if the path already exists.
		/// </para>
		/// </remarks>
		/// <param name="context">The context of call.</param>
		/// <param name="path">The path of value to set.</param>
		/// <param name="value">The value to set. Has to be a valid JSON Value.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		[Obsolete("ITcHmiSrvExtHost.SetConfigValue is obsolete. Use ITcHmiSrvExtAsyncHost.ReplaceConfigValue instead.")]
		ErrorValue SetConfigValue(Context context, string path, Value value);

		/// <summary>Sets a value in the config. Exiting children are deleted. Missing parent objects/arrays are created depending on path.</summary>
		/// <param name="context">The context of call.</param>
		/// <param name="path">The path of value to set.</param>
		/// <param name="value">The value to set. Has to be a valid JSON Value.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue ReplaceConfigValue(Context context, string path, Value value);

		/// <summary>Renames the key or the index in the config.</summary>
		/// <param name="context">The context of call.</param>
		/// <param name="oldPath">The old path of value to rename.</param>
		/// <param name="newPath">The new path of value to rename into.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue RenameConfigValue(Context context, string oldPath, string newPath);

		/// <summary>Deletes a value in the config. This includes all child elements of the path.
		/// Missing indices are created depending on path.</summary>
		/// <param name="context">The context of call.</param>
		/// <param name="path">The path of the value to be deleted.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue DeleteConfigValue(Context context, string path);

		/// <summary>Remove a temporary event.</summary>
		/// <remarks>
		/// <para>The temporary event must be send in advance by <see cref="Send(ref Context, Event)"/>!</para>
		/// <para>If multiple temporary events are send, all events with match to same <see cref="Context.ObjectId"/>, <see cref="Event.Name"/>
		/// and <see cref="Event.Domain"/>, will be removed </para>
		/// </remarks>
		/// <param name="context">Context of event sender.</param>
		/// <param name="e">Event to send.</param>
		/// <returns>Error value. <see cref="ErrorValue.Success"/> if successful.</returns>
		ErrorValue RemoveTemporaryEvent(Context context, Event e);

		/// <summary>Resets all temporary events.</summary>
		/// <param name="context">Context of event sender.</param>
		void ResetTemporaryEvents(Context context);
	}
}
