/*
 * Lists the operations a host offers, each (bar one unregister overload) taking a Context: sending
 * messages or events, executing commands, localizing, managing listeners, notifying alarm changes
 * and reading or writing config values.
 */
using System;


namespace TcHmiSrv
{
    public interface ITcHmiSrvExtHost
	{

        ErrorValue send( Context ctx, Message msg );

        ErrorValue send( Context ctx, Event evt );

        /// <summary>
        /// Overloads with an EventLifetime let the caller choose between persistent and temporary
        /// events.
        /// </summary>
        ErrorValue send( Context ctx, Message msg, EventLifetime lifetime );

        ErrorValue send( Context ctx, Event evt, EventLifetime lifetime );

        ErrorValue exec( Context ctx, CommandGroup commands );

        ErrorValue exec( Context ctx, Command cmd );

        String localize( Context ctx, ILocalizable obj );

        void register_listener( Context ctx, ITcHmiSrvListener handler );

        void register_listener( Context ctx, ITcHmiSrvListener handler, Value settings );

        void unregister_listener( Context ctx, ITcHmiSrvListener handler );

        /// <summary>
        /// This overload takes only the handler and no Context.
        /// </summary>
        void unregister_listener( ITcHmiSrvListener handler );

        /// <summary>
        /// Reports an alarm change to listeners and returns an ErrorValue, as send and exec do.
        /// </summary>
        ErrorValue notify_listener( Context ctx, AlarmChangeType type, Alarm alm );

        ErrorValue set_config_value( Context ctx, string path, Value value );

        Value get_config_value( Context ctx, string path );

        void reset_temporary_events( Context ctx );
	}
}
