/*
 * Picks immediate or delayed logging; Immediately is the zero default.
 */
namespace TcHmiExtensionContainer.Interop
{
	internal enum LogMode
		{
			Immediately = 0,
			Delayed = 1
		}
}
