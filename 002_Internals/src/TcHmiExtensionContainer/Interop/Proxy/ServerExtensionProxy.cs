/*
 * Loads a server extension assembly, creates one instance of its extension type and calls methods
 * on that instance by reflection. The constructor resolves the type name, creates the target and
 * records the location and an optional binder. Callers then look up methods with GetMethod and
 * call them through InvokeMethod. A method named Init is handled specially: it may be attempted
 * only once, it first configures the static TcHmiApplication from its first three arguments, and
 * its argument list is fitted to its parameter count. Invocations share a read lock while Dispose
 * takes the write lock, so disposal waits for running calls and any later call fails with
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

using Internals.Synchronization.Properties.Concurrent;

using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Tools.TypeAttribute;

namespace TcHmiExtensionContainer.Interop.Proxy
{
    internal class ServerExtensionProxy : MarshalByRefObject, IDisposable
    {
        public const string AssemblyNameServerExtension = "TcHmiSrvExtNet";

        public const string MethodNameInitialize = "Init";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _location;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type _targetType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _target;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Binder _binder;

        /// <summary>
        /// This is how long Dispose waits for the write lock; -1 waits without limit.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int _timeoutMilliseconds;

        /// <summary>
        /// Guarded by _isInitializedLock; it marks that Init has been attempted, not that it
        /// succeeded.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isInitialized;

        protected Type TargetType => _targetType;

        protected object Target => _target;

        public string Location => _location;

        /// <summary>
        /// For a location of C:\Ext\MyExt.dll, Name is MyExt and Directory is C:\Ext.
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(_location);

        public string Directory => Path.GetDirectoryName(_location);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReaderWriterLockSlim _proxyLock = new ReaderWriterLockSlim();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _isInitializedLock = new object();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AdvancedThreadSafeProperty<bool> _isDisposed = new AdvancedThreadSafeProperty<bool>(false);

        protected ServerExtensionProxy(string path, bool raw, Func<Assembly, Binder> binder, int timeoutMilliseconds = -1)
        {
            // A raw load reads the bytes so the file is not locked; the resulting assembly then has
            // an empty Location, so the location is taken from the path.
            Assembly assembly = raw ? Assembly.Load(File.ReadAllBytes(path)) : Assembly.LoadFrom(path);

            _location = raw ? Path.GetFullPath(path) : assembly.Location;
            // This sets a static path on TcHmiApplication before the target instance is created;
            // every proxy constructed overwrites it.
            TcHmiApplication.Path = Directory;

            ServerExtensionTypeAttribute attribute = assembly.GetCustomAttribute<ServerExtensionTypeAttribute>();
            // Without the attribute, the type is assumed to be named after the file in both
            // namespace and class, so MyExt.dll resolves to MyExt.MyExt.
            string typeName = attribute == null ? Name + Type.Delimiter + Name : attribute.Type.FullName;
            // Passing true makes a missing type throw TypeLoadException instead of returning null.
            _targetType = assembly.GetType(typeName, true);

            _target = assembly.CreateInstance(_targetType.FullName);
            if (_target == null)
            {
                throw new TypeLoadException(string.Format(CultureInfo.CurrentCulture, "Unable to create an instance of type '{0}' from assembly '{1}'.", typeName, _location));
            }

            // The binder factory receives the loaded assembly; with no factory, _binder stays null
            // and reflection uses its default binder.
            _binder = binder?.Invoke(assembly);
            _timeoutMilliseconds = timeoutMilliseconds;
        }

        protected ServerExtensionProxy(string path, bool raw, int timeoutMilliseconds)
            : this(path, raw, null, timeoutMilliseconds)
        {
        }

        public MethodInfo GetMethod(string name, bool required)
        {
            // An empty name is rejected with the same exception as a null name.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Public, non-public, static and instance members are all searched; an overloaded name
            // makes this call throw AmbiguousMatchException.
            MethodInfo methodInfo = _targetType.GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo == null && required)
            {
                throw new MissingMethodException(_targetType.FullName, name);
            }

            return methodInfo;
        }

        public object InvokeMethod(MethodInfo methodInfo, object[] arguments)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            string methodName = methodInfo.Name;

            object[] args = null;
            if (string.Equals(methodName, MethodNameInitialize, StringComparison.Ordinal))
            {
                // This logic is specific to server extensions.

                lock (_isInitializedLock)
                {
                    // Because the flag is set before the argument checks below, a call rejected
                    // for bad arguments still uses up the only allowed attempt.
                    if (_isInitialized)
                    {
                        throw new InvalidOperationException("An attempt has already been made to invoke the method that initializes the TwinCAT HMI server extension");
                    }

                    _isInitialized = true;

                    if (arguments == null)
                    {
                        throw new ArgumentNullException(nameof(arguments));
                    }


                    int argumentCount = arguments.Length;
                    // Host, context and settings come first; they set up TcHmiApplication.
                    if (argumentCount < 3)
                    {
                        throw new TargetParameterCountException(string.Format(CultureInfo.CurrentCulture, "Parameter count mismatch for method '{0}': Expected three or more parameters.", methodName));
                    }

                    // The casts throw InvalidCastException if the first three arguments are not
                    // host, context and settings in that order.
                    TcHmiApplication.Init((ITcHmiSrvExtMultiHost)arguments[0], (Context)arguments[1], (Value)arguments[2]);

                    ParameterInfo[] parameterInfos = methodInfo.GetParameters();
                    int parameterCount = parameterInfos?.Length ?? 0;

                    // A parameterless Init takes its host, context and settings through
                    // TcHmiApplication instead of through arguments, and is then invoked with null
                    // args.
                    if (parameterCount == argumentCount)
                    {
                        // When the counts match, the caller's array is passed through unchanged.
                        args = arguments;
                    }
                    else if (parameterCount == argumentCount + 1)
                    {
                        // One extra parameter receives the extension's directory: three arguments
                        // to a four-parameter Init become host, context, settings and Directory.
                        args = new object[parameterCount];
                        Array.Copy(arguments, args, argumentCount);
                        args[argumentCount] = Directory;
                    }
                    else if (parameterCount != 0)
                    {
                        // Any other nonzero count is rejected; a parameterless Init leaves args
                        // null.
                        throw new TargetParameterCountException(string.Format(CultureInfo.CurrentCulture, "Parameter count mismatch for method '{0}': Expected {1} parameters.", methodName, parameterCount));
                    }
                }
            }
            else
            {
                // Methods other than Init get their arguments with no checks or changes.
                args = arguments;
            }


            // Many invocations may hold the read lock at once. Dispose needs the write lock, so it
            // cannot finish while any call is inside this block.
            _proxyLock.EnterReadLock();
            try
            {
                // The check sits under the read lock, so no call can start on a target that
                // Dispose has already disposed.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(Name);
                }

                // Exceptions thrown by the target arrive wrapped in TargetInvocationException; the
                // culture argument is null.
                return methodInfo.Invoke(_target, BindingFlags.Default, _binder, args, null);
            }
            finally
            {
                _proxyLock.ExitReadLock();
            }
        }

        public T InvokeMethod<T>(MethodInfo methodInfo, object[] arguments)
        {
            // A null result cast to a value type T throws instead of returning a default.
            return (T)InvokeMethod(methodInfo, arguments);
        }

        public object InvokeMethod(string name, object[] arguments)
        {
            // The method must exist; a missing name throws MissingMethodException.
            MethodInfo methodInfo = GetMethod(name, true);
            return InvokeMethod(methodInfo, arguments);
        }

        public T InvokeMethod<T>(string name, object[] arguments)
        {
            return (T)InvokeMethod(name, arguments);
        }

        // Enforces infinite lifetime.
        public sealed override object InitializeLifetimeService()
        {
            return null;
        }

        public virtual bool IsDisposed
        {
            get { return _isDisposed.SafeValue; }
            private set { _isDisposed.SafeValue = value; }
        }

        protected virtual void Dispose(bool disposing)
        {
            ReaderWriterLockSlim valueLock = _isDisposed.ValueLock;

            // Only one thread can hold an upgradeable read lock at a time, so concurrent Dispose
            // calls run one after another; the flag is read through UnsafeValue while this lock is
            // held.
            valueLock.EnterUpgradeableReadLock();
            try
            {
                if (!_isDisposed.UnsafeValue)
                {
                    if (disposing)
                    {
                        // On timeout the flag stays false and the target is not disposed, so
                        // Dispose can be called again.
                        if (!_proxyLock.TryEnterWriteLock(_timeoutMilliseconds))
                        {
                            throw new TimeoutException("The server extension proxy cannot be disposed within the specified interval");
                        }

                        try
                        {
                            // The target is disposed only if it implements IDisposable, and only
                            // on the explicit path.
                            if (_target is IDisposable disposable)
                            {
                                disposable.Dispose();
                            }

                            IsDisposed = true;
                            // Returning here skips the assignment below, which serves only the
                            // path without disposing.
                            return;
                        }
                        finally
                        {
                            _proxyLock.ExitWriteLock();
                        }
                    }

                    // With disposing false, the object is only marked disposed; no proxy lock is
                    // taken and the target is left as is.
                    IsDisposed = true;
                }
            }
            finally
            {
                valueLock.ExitUpgradeableReadLock();
            }
        }

        public void Dispose()
        {
            // Dispose(true) disposes the target; it can throw TimeoutException if running calls
            // outlast _timeoutMilliseconds.
            Dispose(true);
        }
    }
}
