using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace TcHmiExtensionContainer
{
    /// <summary>
    /// Ensures that COM security is initialized for an extension assembly
    /// that has opted-in via the <c>RequiresComSecurityAttribute</c> marker attribute.
    /// </summary>
    /// <remarks>
    /// The initialization runs at most once per process. It has no effect on
    /// non-Windows hosts or for extension assemblies without the marker attribute.
    /// </remarks>
    internal static class ComSecurity
    {
        /// <summary>
        /// The name of the marker attribute that any extension may carry.
        /// Only the attribute's presence matters, not its value.
        /// </summary>
        private const string RequiresAttributeName = "RequiresComSecurityAttribute";

        /// <summary>
        /// The RPC authentication level to request (<c>RPC_C_AUTHN_LEVEL_PKT</c>).
        /// </summary>
        private const int RpcCAuthnLevelPkt = 4;

        /// <summary>
        /// The RPC impersonation level to request (<c>RPC_C_IMP_LEVEL_IMPERSONATE</c>).
        /// </summary>
        private const int RpcCImpLevelImpersonate = 3;

        /// <summary>
        /// The flags to pass to <c>CoInitializeEx</c> when COM has not yet been initialized on the current thread.
        /// </summary>
        private const uint CoinitMultithreaded = 0;

        /// <summary>
        /// HRESULT returned when COM security has already been initialized in this process.
        /// </summary>
        /// <remarks>
        /// The call is idempotent: a prior successful <c>CoInitializeSecurity</c>
        /// is treated as success.
        /// </remarks>
        private const int RpcETooLate = unchecked((int)0x80010119);

        /// <summary>
        /// HRESULT returned when the current thread has not yet been initialized for COM.
        /// </summary>
        /// <remarks>
        /// <c>CoInitializeSecurity</c> requires COM to be initialized on the
        /// calling thread first.
        /// </remarks>
        private const int CoENotInitialized = unchecked((int)0x800401F0);

        /// <summary>
        /// ExecutionAndPublication runs Initialize once per process even under concurrent callers;
        /// the cached HRESULT, including a failure, is reused by every later call.
        /// </summary>
        private static readonly Lazy<int> s_initialization = new Lazy<int>(Initialize, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Ensures COM security is initialized when <paramref name="extensionAssembly"/>
        /// declares the <see cref="RequiresAttributeName"/> marker attribute.
        /// </summary>
        /// <param name="extensionAssembly">The loaded extension assembly that is about to be executed.</param>
        public static void EnsureInitializedFor(Assembly extensionAssembly)
        {
            // CoInitializeSecurity exists only on Windows, so other hosts skip the check entirely.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            if (extensionAssembly != null && RequiresComSecurity(extensionAssembly))
            {
                EnsureInitialized();
            }
        }

        /// <summary>
        /// Reports whether the supplied assembly declares the <c>RequiresComSecurityAttribute</c> marker attribute.
        /// </summary>
        /// <param name="extensionAssembly">The loaded extension assembly.</param>
        /// <returns><c>true</c> when the marker attribute is present on the assembly; otherwise, <c>false</c>.</returns>
        internal static bool RequiresComSecurity(Assembly extensionAssembly)
        {
            foreach (CustomAttributeData data in extensionAssembly.CustomAttributes)
            {
                // The match is on the simple type name only, so an attribute of that name from any
                // namespace or assembly counts.
                if (string.Equals(data.AttributeType.Name, RequiresAttributeName, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the cached one-time initialization and throws on any non-recoverable HRESULT.
        /// </summary>
        private static void EnsureInitialized()
        {
            int hr = s_initialization.Value;

            // RPC_E_TOO_LATE means security was already set for the process and is accepted; any
            // other negative HRESULT throws, and every later call throws again because the value
            // is cached.
            if (hr < 0 && hr != RpcETooLate)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Initializes COM security for the current thread and process.
        /// </summary>
        /// <returns>An <c>HRESULT</c> value where <c>S_OK</c> reports successful initialization.</returns>
        private static int Initialize()
        {
            int hr = CoInitializeSecurity();

            // CoInitializeSecurity needs COM on the calling thread, so on that specific error COM
            // is initialized as multithreaded and the call retried once. The CoInitializeEx result
            // is ignored; a failure shows up through the retried call.
            if (hr == CoENotInitialized)
            {
                NativeMethods.CoInitializeEx(IntPtr.Zero, CoinitMultithreaded);

                hr = CoInitializeSecurity();
            }

            return hr;
        }

        /// <summary>
        /// Performs the unmanaged <c>CoInitializeSecurity</c> call.
        /// </summary>
        /// <returns>The <c>HRESULT</c> reported by <c>CoInitializeSecurity</c>.</returns>
        private static int CoInitializeSecurity()
        {
            // A null security descriptor and -1 authentication services let COM choose the
            // defaults; only the authentication and impersonation levels are set explicitly.
            return NativeMethods.CoInitializeSecurity(
                IntPtr.Zero,
                -1,
                IntPtr.Zero,
                IntPtr.Zero,
                RpcCAuthnLevelPkt,
                RpcCImpLevelImpersonate,
                IntPtr.Zero,
                0,
                IntPtr.Zero);
        }

        private static class NativeMethods
        {
            /// <summary>
            /// SafeDirectories keeps ole32.dll from being loaded out of the application or current
            /// directory.
            /// </summary>
            [DllImport("ole32.dll", EntryPoint = "CoInitializeSecurity")]
            [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
            public static extern int CoInitializeSecurity(
                IntPtr pSecDesc,
                int cAuthSvc,
                IntPtr asAuthSvc,
                IntPtr pReserved1,
                int dwAuthnLevel,
                int dwImpLevel,
                IntPtr pAuthList,
                int dwCapabilities,
                IntPtr pReserved3);

            [DllImport("ole32.dll", EntryPoint = "CoInitializeEx")]
            [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
            public static extern int CoInitializeEx(IntPtr pvReserved, uint dwCoInit);
        }
    }
}
