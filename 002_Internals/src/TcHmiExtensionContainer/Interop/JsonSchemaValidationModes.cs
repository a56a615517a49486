/*
 * A flag set for the directions in which JSON schema validation applies.
 */
using System;

namespace TcHmiExtensionContainer.Interop
{
    [Flags]
    public enum JsonSchemaValidationModes
    {
        None = 0,
        Send = 1 << 0,
        Receive = 1 << 1,
    }
}
