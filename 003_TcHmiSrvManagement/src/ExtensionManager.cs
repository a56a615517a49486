/*
 * Loads a server extension from an assembly and runs it. The constructor resolves the extension's
 * main type, either the type named by an ExtensionTypeAttribute or a type named after the
 * assembly, and creates one instance of it. Initialize starts that instance once, through
 * IExtension when the instance implements it and otherwise through a reflected Init method.
 * InvokeMethod then calls members on the instance by name. Initialize and Dispose share
 * _initializeLock, and each InvokeMethod call holds a read lock that Dispose must take for
 * writing, so disposal waits for running calls before it drops the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Internals.Synchronization.Properties.Concurrent;
using System.Threading;
using TcHmiSrv.Core;


namespace TcHmiSrv.Management
{
    /// <summary>
    /// Holds the single extension instance created in the constructor. Once Dispose has run,
    /// Initialize and InvokeMethod throw ObjectDisposedException.
    /// </summary>
    public sealed class ExtensionManager : IDisposable
    {

        #region Constants

        /// <summary>
        /// Covers public and non-public instance members only, so a static Init, or a static member
        /// named in InvokeMethod, is not found.
        /// </summary>
        public const BindingFlags DEFAULT_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public;

        public const string METHOD_NAME_INITIALIZE = "Init";

        #endregion


        #region Readonly and Constant Fields

        /// <summary>
        /// Assembly location, handed to the extension either as ExtensionPath or as the third
        /// argument of a three-parameter Init.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _path = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type _defaultType = null;

        #endregion


        #region Fields

        /// <summary>
        /// Serializes Initialize calls with each other and with Dispose, so initialization cannot
        /// run twice or overlap disposal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _initializeLock = new object();

        /// <summary>
        /// Each InvokeMethod call takes this lock for reading, so many calls can run at once;
        /// Dispose takes it for writing and therefore waits until none are running.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReaderWriterLockSlim _invokeMethodLock = new ReaderWriterLockSlim();

        #endregion


        #region Constructors and Destructors

        public ExtensionManager(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            _path = assembly.Location;

            // Keeps only the simple name, so a full name beginning "MyExt, Version=..." yields
            // "MyExt".
            var assemblyNameParts = new AssemblyName(assembly.FullName);
            Name = assemblyNameParts.Name;

            string typeFullName = "";
            var attribute = assembly.GetCustomAttribute(typeof(ExtensionTypeAttribute)) as ExtensionTypeAttribute;

            // Without the attribute, the namespace and the class are both assumed to carry the
            // assembly's name: an assembly named MyExt yields MyExt.MyExt.
            if (attribute == null)
            {
                typeFullName = Name + '.' + Name;
            }
            else
            {
                typeFullName = attribute.Type.FullName;
            }

            // GetType returns null instead of throwing when the name is not found, hence the
            // explicit check below.
            _defaultType = assembly.GetType(typeFullName);

            if (_defaultType == null)
            {
                throw new BadImageFormatException(string.Format("Could not get the type of class '{0}'.", typeFullName), assembly.FullName);
            }

            _instance = assembly.CreateInstance(typeFullName);

            if (_instance == null)
            {
                throw new BadImageFormatException(string.Format("Could not create an instance of class '{0}'.", typeFullName), assembly.FullName);
            }
        }

        #endregion

        #region Properties

        public string Name
        {
            get;
        }


        /// <summary>
        /// Set only by a successful Initialize and never reset.
        /// </summary>
        public bool IsInitialized
        {
            get;
            private set;
        }




        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _instance;
        #endregion


        #region Methods

        /// <summary>
        /// Returns the extension's own ErrorValue. Only a result equal to default(ErrorValue) sets
        /// IsInitialized, so after any other result Initialize may be called again.
        /// </summary>
        public ErrorValue Initialize(ITcHmiSrvExtHost host, Context context)
        {

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            lock (_initializeLock)
            {
                // Checked inside the lock because Dispose sets the flag while holding the same
                // lock, so a disposal that has finished is always seen here.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.Name);
                }
                if (IsInitialized)
                {
                    throw new InvalidOperationException(string.Format("Server extension '{0}' has already been initialized.", this.Name));
                }






                var result = default(ErrorValue);

                // if we have already the interface and way how to initialize the extension we can use it
                if (_instance is IExtension)
                {
                    IExtension ext = null;

                    // if it's an extension with path, set the path and initialize it with the init() method of the extension
                    if (_instance is ExtensionWithPath)
                    {
                        ExtensionWithPath extWithPath = _instance as ExtensionWithPath;

                        // The path must be assigned before Init runs, because Init is the first
                        // call the extension receives from the host. A retry after a failed Init
                        // finds it set already.
                        if (extWithPath.ExtensionPath != _path)
                        {
                            extWithPath.ExtensionPath = _path;
                        }
                        ext = extWithPath;
                    }
                    // otherwise just initialize it
                    else
                    {
                        ext = _instance as IExtension;
                    }

                    result = ext.Init(host, context);
                }
                else
                {
                    var arguments = new List<object>() { host, context };
                    var types = new List<Type>() { typeof(ITcHmiSrvExtHost), typeof(Context) };

                    // Try to install the server extension via a method with two
                    // parameters (ITcHmiSrvExtHost, Context).
                    var method = _defaultType.GetMethod(
                            METHOD_NAME_INITIALIZE,
                            DEFAULT_BINDING_FLAGS,
                            default(Binder),
                            types.ToArray(),
                            default(ParameterModifier[])
                        );

                    // Second try: Install the server extension via a method with three
                    // parameters (ITcHmiSrvExtHost, Context, string).
                    if (method == null)
                    {
                        // The types and arguments lists grow together, so the argument array
                        // matches the three-parameter signature found here.
                        types.Add(typeof(string));

                        method = _defaultType.GetMethod(
                                METHOD_NAME_INITIALIZE,
                                DEFAULT_BINDING_FLAGS,
                                default(Binder),
                                types.ToArray(),
                                default(ParameterModifier[])
                            );

                        if (method == null)
                        {
                            throw new MissingMethodException(_defaultType.FullName, METHOD_NAME_INITIALIZE);
                        }

                        arguments.Add(_path);
                    }

                    // An exception thrown inside the reflected Init reaches the caller wrapped in
                    // TargetInvocationException, and IsInitialized stays false.
                    result = (ErrorValue)method.Invoke(_instance, DEFAULT_BINDING_FLAGS,
                        default(Binder), arguments.ToArray(), CultureInfo.CurrentCulture);
                }

                if (result == default(ErrorValue))
                {
                    IsInitialized = true;
                }

                return result;

            }

        }


        /// <summary>
        /// Calls an instance member of the extension type by name, choosing among overloads by the
        /// runtime types of the arguments. It returns the member's return value, or null for a void
        /// method.
        /// </summary>
        public object InvokeMethod(string name, object[] arguments)
        {
            _invokeMethodLock.EnterReadLock();

            try
            {
                // Checked under the read lock. Dispose sets the flag while holding the write lock,
                // so a call either sees the flag or finishes before _instance is cleared.
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException(this.Name);
                }

                return _defaultType.InvokeMember(name, DEFAULT_BINDING_FLAGS, default(Binder), _instance, arguments);
            }
            finally
            {
                _invokeMethodLock.ExitReadLock();
            }
        }







        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AdvancedThreadSafeProperty<bool> _isDisposed = new AdvancedThreadSafeProperty<bool>(false);

        /// <summary>
        /// Gets a <see cref="bool" /> indicating whether this instance has been disposed.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if disposed, otherwise <see langword="false" />.
        /// </value>
        public bool IsDisposed
        {
            get { return _isDisposed.SafeValue; }
            private set { _isDisposed.SafeValue = value; }
        }


        /// <summary>
        /// Locks are taken in a fixed order: the flag's ValueLock, then _initializeLock, then the
        /// write lock of _invokeMethodLock. When disposing is true the flag is set inside all three
        /// and the method returns early, so the final assignment runs only when disposing is false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            _isDisposed.ValueLock.EnterUpgradeableReadLock();

            try
            {
                // A repeated call finds the flag already set and does nothing.
                if (!_isDisposed.UnsafeValue)
                {
                    if (disposing)
                    {
                        lock (_initializeLock)
                        {
                            _invokeMethodLock.EnterWriteLock();

                            try
                            {
                                // Dropping this reference lets the extension object be collected,
                                // and GC.Collect asks for a collection right away.
                                _instance = default(object);
                                GC.Collect();
                                IsDisposed = true;
                                return;
                            }
                            finally
                            {
                                _invokeMethodLock.ExitWriteLock();
                            }
                        }
                    }

                    IsDisposed = true;
                }
            }
            finally
            {
                _isDisposed.ValueLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Releases all unmanaged and managed resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Passes true, so the instance is released while both _initializeLock and the write
            // lock are held.
            this.Dispose(true);
        }   // Dispose

        #endregion

    }

}
