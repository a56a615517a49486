namespace TcHmiSrv
{
    /// <summary>
    /// Lifetime of the event instance.
    /// </summary>
    public enum EventLifetime
    {
        /// <summary>
        /// Event will reside until it is deleted by the user.
        /// </summary>
        EventLifetime_Persistent = 0,
        /// <summary>
        /// Event will disappear as soon as the endpoint is disconnected.
        /// </summary>
        EventLifetime_Temporary = 1,
    };
}
