/*
 * Loads a server extension type from an assembly, creates one instance of it, and forwards
 * reflective method calls to that instance for a caller that may sit across a remoting boundary.
 * The constructor points the static TcHmiApplication.Path at the assembly's directory, resolves
 * the target type and instantiates it. Callers then look methods up with GetMethod and run them
 * with InvokeMethod. The first call of the method named Init is intercepted to initialize
 * TcHmiApplication and, when the method's signature asks for it, to append the assembly directory
 * as an extra argument. A reader-writer lock lets calls run concurrently, while Dispose waits up
 * to a timeout for running calls to finish before disposing the instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

using TcHmiExtensionContainer.Interop.Internals.Synchronization.Properties.Concurrent;

using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.TypeAttribute;

#pragma warning disable CA1001

namespace TcHmiExtensionContainer.Interop
{
    /// <summary>
    /// Hosts a TwinCAT HMI server extension assembly and provides a proxy to access the extension.
    /// </summary>
    internal sealed class ServerExtensionProxy : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// The name of the method to initialize the TwinCAT HMI server extension.
        /// </summary>
        public const string MethodNameInitialize = "Init";

        #region Fields

        /// <summary>
        /// Directory of the extension assembly; it becomes the static application path and is
        /// appended to Init arguments when the signature has room for it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _assemblyDirectoryPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type _targetType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _target;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TimeSpan _disposeTimeout;

        /// <summary>
        /// Each invocation holds this lock for read and Dispose takes it for write, so disposal
        /// never overlaps a running extension call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReaderWriterLockSlim _proxyLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Serializes the check-and-set of _isInitialized so that only one concurrent Init call can
        /// get past the check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isInitializedLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AdvancedThreadSafeProperty<bool> _isDisposed = new AdvancedThreadSafeProperty<bool>(false);

        /// <summary>
        /// Becomes true on the first Init attempt and is never reset.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isInitialized;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerExtensionProxy"/> class with the specified <see cref="Assembly"/> and timeout to dispose the extension.
        /// </summary>
        /// <param name="assembly">The <see cref="Assembly"/> that holds the TwinCAT HMI server extension.</param>
        /// <param name="disposeTimeout">If the extension is not disposed within a given time, an exception is thrown.</param>
        public ServerExtensionProxy(Assembly assembly, TimeSpan disposeTimeout)
        {
            ArgumentNullException.ThrowIfNull(assembly);

            var assemblyLocation = assembly.Location;
            // Assemblies loaded from a byte array have an empty Location, and a file path is
            // needed here to derive both the directory and the default type name.
            if (string.IsNullOrEmpty(assemblyLocation))
            {
                throw new ArgumentException("Assembly location cannot be null or empty.", nameof(assembly));
            }

            _assemblyDirectoryPath = Path.GetDirectoryName(assemblyLocation)!;

            #region Set path of server extension interop assembly

            // The path is set before the extension instance is created below; because it is
            // static, it applies to every user of TcHmiApplication in the process.
            TcHmiApplication.Path = _assemblyDirectoryPath;

            #endregion Set path of server extension interop assembly

            #region Look up server extension type

            var assemblyName = Path.GetFileNameWithoutExtension(assemblyLocation)!;
            var attribute = assembly.GetCustomAttribute<ServerExtensionTypeAttribute>();
            // Without the attribute, an assembly file named MyExt.dll resolves to the type
            // MyExt.MyExt, because Type.Delimiter is a dot.
            var typeName = attribute is null
                ? assemblyName + Type.Delimiter + assemblyName                  //Format: 'Namespace(s).Type' where 'Namespace(s)' and 'Type' are both the name of the assembly
                : attribute.Type.FullName;                                      //Format: 'Namespace(s).Type'

            // With throwOnError set, a missing type raises TypeLoadException here instead of
            // returning null.
            _targetType = assembly.GetType(typeName!, throwOnError: true)!;

            #endregion Look up server extension type

            #region Instantiate server extension type

            // CreateInstance needs a public parameterless constructor; a null result is turned
            // into a TypeLoadException naming the type and the file.
            _target = assembly.CreateInstance(_targetType.FullName!)
                      ?? throw new TypeLoadException(string.Format(CultureInfo.CurrentCulture,
                             "Unable to create an instance of type '{0}' from assembly '{1}'.",
                             typeName,
                             assemblyLocation));

            #endregion Instantiate server extension type

            #region Set timeout

            _disposeTimeout = disposeTimeout;

            #endregion Set timeout
        }

        /// <summary>
        /// Searches the target type of the TwinCAT HMI server extension proxy.
        /// </summary>
        /// <param name="name">The name of the method to find.</param>
        /// <param name="required">Specifies whether the method as to be available.</param>
        /// <returns>The <see cref="MethodInfo"/> for the required method or null if the method is not required and not available.</returns>
        public MethodInfo? GetMethod(string name, bool required)
        {
            ArgumentNullException.ThrowIfNullOrEmpty(name);

            // Static and non-public methods are found too; if overloads share the name, GetMethod
            // with these flags throws AmbiguousMatchException.
            var methodInfo = _targetType.GetMethod(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (methodInfo is null && required)
            {
                throw new MissingMethodException(_targetType.FullName, name);
            }

            return methodInfo;
        }

        /// <summary>
        /// Invokes the method of the TwinCAT HMI server extension proxy.
        /// </summary>
        /// <param name="methodInfo">The method to invoke.</param>
        /// <param name="arguments">The arguments of the method invocation.</param>
        /// <returns>The return value of the method invocation.</returns>
        public object? InvokeMethod(MethodInfo methodInfo, object?[]? arguments)
        {
            ArgumentNullException.ThrowIfNull(methodInfo);

            var methodName = methodInfo.Name;
            object?[]? effectiveArguments = null;

            // The comparison is ordinal and case-sensitive, so only a method named exactly Init
            // gets the one-time setup below.
            if (string.Equals(methodName, MethodNameInitialize, StringComparison.Ordinal))
            {
                lock (_isInitializedLock)
                {
                    #region Check if extension is already initialized

                    if (_isInitialized)
                    {
                        throw new InvalidOperationException("An attempt has already been made to invoke the method that initializes the TwinCAT HMI server extension");
                    }

                    // The flag is set before the arguments are validated, so even an Init call
                    // that throws below uses up the single permitted attempt.
                    _isInitialized = true;

                    #endregion Check if extension is already initialized

                    #region Set up object that provides access to the TwinCAT HMI server

                    ArgumentNullException.ThrowIfNull(arguments);

                    var argumentCount = arguments.Length;
                    if (argumentCount < 2)
                    {
                        throw new TargetParameterCountException(string.Format(CultureInfo.CurrentCulture,
                            "Parameter count mismatch for method '{0}': Expected two or more parameters.",
                            methodName));
                    }

                    var multiHost = arguments[0];
                    var context = arguments[1];
                    var runtimeToken = arguments[2];

                    // The first three arguments are cast to the server host, context and runtime
                    // token types; a wrong type fails here with InvalidCastException before the
                    // extension method runs.
                    TcHmiApplication.Init((ITcHmiSrvExtMultiHost)multiHost!, (Context)context!, (Value)runtimeToken!);

                    #endregion Set up object that provides access to the TwinCAT HMI server

                    #region Add path of extension assembly directory to arguments

                    var methodParameters = methodInfo.GetParameters();
                    var methodParameterCount = methodParameters.Length;

                    // For three arguments, a three-parameter Init receives them unchanged, and a
                    // four-parameter Init receives a new four-element array with the directory
                    // path at index 3. A parameterless Init receives null, and any other count
                    // throws.
                    if (methodParameterCount == argumentCount)
                    {
                        effectiveArguments = arguments;
                    }
                    else if (methodParameterCount != 0)
                    {
                        var argumentCountIncludingPath = argumentCount + 1;

                        if (methodParameterCount == argumentCountIncludingPath)
                        {
                            effectiveArguments = new object[argumentCountIncludingPath];
                            Array.Copy(arguments, effectiveArguments, argumentCount);
                            effectiveArguments[argumentCount] = _assemblyDirectoryPath;
                        }
                        else
                        {
                            throw new TargetParameterCountException(string.Format(CultureInfo.CurrentCulture,
                                "Parameter count mismatch for method '{0}': Expected {1} parameters.",
                                methodName,
                                methodParameterCount));
                        }
                    }

                    #endregion Add path of extension assembly directory to arguments
                }
            }
            else
            {
                effectiveArguments = arguments;
            }

            // The read lock is taken only after the Init handling, so the lock on _isInitialized
            // and the proxy lock are never held together.
            _proxyLock.EnterReadLock();
            try
            {
                // Checking the flag while holding the read lock means that once Dispose has set it
                // under the write lock, no further call reaches the extension.
                ObjectDisposedException.ThrowIf(IsDisposed, this);

                #region Reflective call of TwinCAT HMI server extension method

                try
                {
                    // For a static method, reflection ignores the _target argument.
                    return methodInfo.Invoke(_target, BindingFlags.Default, null, effectiveArguments, null);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is not null)
                {
                    // Unwrapping rethrows the extension's own exception, so callers see its real
                    // type rather than a reflection wrapper.
                    throw ex.InnerException;
                }

                #endregion Reflective call of TwinCAT HMI server extension method
            }
            finally
            {
                _proxyLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so it is not collected while
        /// the host still holds a proxy to it.
        /// </summary>
        public override object? InitializeLifetimeService()
        {
            return null;
        }

        #region IDisposable Implementation

        private bool IsDisposed
        {
            get { return _isDisposed.SafeValue; }
            set { _isDisposed.SafeValue = value; }
        }

        /// <summary>
        /// The upgradeable read lock on the disposal flag serializes disposal attempts, and the
        /// early return makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            var lockNoRecursion = _isDisposed.ValueLock;

            lockNoRecursion.EnterUpgradeableReadLock();

            try
            {
                if (_isDisposed.UnsafeValue)
                {
                    return;
                }

                if (disposing)
                {
                    // Waits for in-flight InvokeMethod calls to release their read locks; if they
                    // take longer than _disposeTimeout, nothing is disposed and the flag stays
                    // false.
                    if (!_proxyLock.TryEnterWriteLock(_disposeTimeout))
                    {
                        throw new TimeoutException("The server extension proxy cannot be disposed within the specified interval");
                    }

                    try
                    {
                        // The extension instance is disposed only if it implements IDisposable;
                        // the proxy is marked disposed either way.
                        if (_target is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }

                        IsDisposed = true;
                    }
                    finally
                    {
                        _proxyLock.ExitWriteLock();
                    }
                }
                else
                {
                    // On this path, the instance is only marked disposed, without waiting for the
                    // proxy lock or disposing the extension.
                    IsDisposed = true;
                }
            }
            finally
            {
                lockNoRecursion.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Can throw TimeoutException if extension calls are still running when the timeout
        /// expires.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Implementation
    }
}

#pragma warning restore CA1001
