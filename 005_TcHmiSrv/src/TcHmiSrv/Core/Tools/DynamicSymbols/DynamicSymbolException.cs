/*
 * Exception for a failed dynamic symbol command. It requires both the command and an inner
 * exception, and its message appends the command as ToJson(true) output.
 */
using System;

using TcHmiSrv.Core.Tools.Json.Extensions;

namespace TcHmiSrv.Core.Tools.DynamicSymbols {

	public class DynamicSymbolException : Exception {

		public DynamicSymbolException(String message, Command command, Exception innerException) : base(message, innerException ?? throw new ArgumentNullException(nameof(innerException))) {
			Command = command ?? throw new ArgumentNullException(nameof(command));
		}

		public Command Command { get; }

		public override String Message => String.Join(Environment.NewLine, base.Message, $"Command: {Command.ToJson(true)}");

	}

}
