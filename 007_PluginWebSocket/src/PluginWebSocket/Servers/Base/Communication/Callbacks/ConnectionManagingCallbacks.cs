using System;

namespace PluginWebSocket.Servers.Base.Communication.Callbacks;

/// <summary>
///   Defines the callback to call if a client connection is about to change.
/// </summary>
/// <param name="isAlive">
///   A value specifying whether the client connection is alive or not.
/// </param>
/// <returns>
///   <c>true</c>, if the connection should be closed, <c>false</c> otherwise.
/// </returns>
public delegate bool ConnectionChangedCallback(bool isAlive);

/// <summary>
///   Defines the callback to call if an error occurs while connection managing.
/// </summary>
public delegate void ConnectionErrorCallback(Exception exception);
