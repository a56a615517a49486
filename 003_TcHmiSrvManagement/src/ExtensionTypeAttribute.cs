/*
 * Assembly attribute naming one required Type; null throws, and only one is allowed per assembly.
 */
using System;

namespace TcHmiSrv.Management
{
	[AttributeUsage(
		AttributeTargets.Assembly,
		AllowMultiple = false)]
	public sealed class ExtensionTypeAttribute
		: Attribute
	{
		public ExtensionTypeAttribute(Type type)
		{
			this.Type = type ?? throw new ArgumentNullException(nameof(type));
		}

		public Type Type { get; }
	}
}
