/*
 * Names a target framework family, with None as the zero default.
 */
namespace Internals.DotNet
{
	internal enum TargetFramework
        {
		None,
		NetStandard,
		NetCoreApp,
		NetFramework
        }
}
