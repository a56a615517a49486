using System;


namespace TcHmiSrv
{
    /// <summary>
    /// Interface that all listeners must implement
    /// </summary>
    public interface ITcHmiSrvListener
    {
        /// <summary>
        /// Selects which listener kind the handler is registered as.
        /// </summary>
        ListenerType Type { get; }
    }
};
