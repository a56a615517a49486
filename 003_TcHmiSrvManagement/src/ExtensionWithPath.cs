/*
 * Abstract extension base whose path can be written once after construction; subclasses supply
 * Init.
 */
using System;
using System.Diagnostics;
using TcHmiSrv.Core;

namespace TcHmiSrv.Management
{
	public abstract class ExtensionWithPath
		: IExtension
	{
		protected ExtensionWithPath()
		{
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object _extensionPathLock = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _extensionPath = string.Empty;

		public string ExtensionPath
		{
			get
			{
				return _extensionPath;
			}
			set
			{
				// The lock makes concurrent setters check and write in turn, so only one can
				// succeed.
				lock (_extensionPathLock)
				{
					// Null or empty values leave the path settable, so a later assignment is still
					// allowed.
					if (!string.IsNullOrEmpty(_extensionPath))
					{
						throw new InvalidOperationException("The path of the server extension has already been set.");
					}

					_extensionPath = value;
				}
			}
		}

		public abstract ErrorValue Init(
			ITcHmiSrvExtHost host,
			Context context);
	}
}
