/*
 * Reports which .NET runtime family the process runs on by matching the start of
 * RuntimeInformation.FrameworkDescription, which is read once when the class is first used. Each
 * flag is computed once during type initialization by CheckRunning, using an ordinal prefix test.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Internals.Runtime
{
    internal static class FrameworkInformation
    {
        #region Constants

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string FrameworkDescriptionNet = ".NET";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string FrameworkDescriptionNetCore = ".NET Core";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string FrameworkDescriptionNetFramework = ".NET Framework";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const string FrameworkDescriptionNetNative = ".NET Native";

        #endregion Constants

        #region Fields

        /// <summary>
        /// This field is declared before the properties because static initializers run in textual
        /// order. If it were moved below them, CheckRunning would read null and the type
        /// initializer would fail.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string s_frameworkDescription = RuntimeInformation.FrameworkDescription;

        #endregion Fields

        #region Properties

        private static bool CheckRunning(string frameworkDescription)
        {
            var result = s_frameworkDescription.StartsWith(frameworkDescription, StringComparison.Ordinal);

            return result;
        }

        /// <summary>
        /// ".NET" is a prefix of each of the other three descriptions, so those three must be
        /// excluded explicitly. A description starting with ".NET Core" makes RunningNetCore true
        /// and this property false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static bool RunningNet { get; } = CheckRunning(FrameworkDescriptionNet) && !CheckRunning(FrameworkDescriptionNetCore) && !CheckRunning(FrameworkDescriptionNetFramework) && !CheckRunning(FrameworkDescriptionNetNative);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static bool RunningNetCore { get; } = CheckRunning(FrameworkDescriptionNetCore);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static bool RunningNetFramework { get; } = CheckRunning(FrameworkDescriptionNetFramework);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static bool RunningNetNative { get; } = CheckRunning(FrameworkDescriptionNetNative);

        #endregion Properties
    }
}
