using System;

namespace TcHmiExtensionContainer.Interop.Communication.Json
{
    /// <summary>
    /// Determines in which way json schema validation should be performed.
    /// </summary>
    [Flags]
    public enum JsonSchemaValidationModes
        {
        /// <summary>
        /// <inheritdoc cref="TcHmiSrvExtFramework.Internal.Json.JsonSchemaValidationModes.None"/>
        /// </summary>
        None = 0,
        /// <summary>
        /// <inheritdoc cref="TcHmiSrvExtFramework.Internal.Json.JsonSchemaValidationModes.Send"/>
        /// </summary>
        Send = 1,
        /// <summary>
        /// <inheritdoc cref="TcHmiSrvExtFramework.Internal.Json.JsonSchemaValidationModes.Receive"/>
        /// </summary>
        Receive = 2
        }
}
