using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using TcHmiSrv.Core.Duplication;
using Internals.Functions;
using Internals.Reference;
using TcHmiSrv.Core.Substitution;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// Holds all data for a specific command.
    /// </summary>
    public sealed class Command
        : IExchangeable<Command>, ICommandMapper // IExchangeable<Command>, ICommandMapper
        , ICopyable<Command> // ICopyable<Command>, IDeepCopyable<Command>, IShallowCopyable<Command>, IEquatable<Command>
    {
        #region Fields

        /// <summary>
        /// Holds the result of the command execution.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ErrorValue _result;

        /// <summary>
        /// Holds additional flags used for internal uses.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        InternalCommandOption _flags = InternalCommandOption.Changed;

        /// <summary>
        /// Holds the full name (including namespaces) of the symbol this command is for.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _name = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the in context normalized name of the symbol this command is for.
        /// </summary>
        /// <remarks>
        /// Normalized name is basically a resolved version of the <see cref="_name"/>
        /// property, but imune against variable changes.
        /// </remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _mapping = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the value for the domain property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _domain = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the value for the custom data property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _customerData = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        ///  Holds the value for the path property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _path = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the result string of the command execution.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _resultString = new DefaultNonNullable<string>(String.Empty);

        /// <summary>
        /// Holds the .NET symbol name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _symbolName = new DefaultNonNullable<string>(String.Empty);

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Indicates if this command is set.
        /// </summary>
        /// <remarks>
        /// Commands will be marked unset when they've been processed, causing a value change,
        /// and then send to the Client. 
        /// </remarks>
        public bool IsSet { get; private set; } = true;

        /// <summary>
        /// Gets the timestamp the extension started processing this command.
        /// </summary>
        /// <remarks>
        /// The value is available after the extension setup phase.
        /// </remarks>
        public DateTime ProcessedStart { get; private set; } = UnixTime.UnixEpoch;

        /// <summary>
        /// Gets the timestamp the extension stopped processing this command.
        /// </summary>
        /// <remarks>
        /// The value is available after the extension setup phase.
        /// </remarks>
        public DateTime ProcessedEnd { get; private set; } = UnixTime.UnixEpoch;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// </summary>
        public Command()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// </summary>
        /// <param name="name">The name of the command.</param>
        public Command(string name)
        {
            // Only the name is set. All other members keep their defaults, including IsSet true
            // and the Changed flag.
            Name = name;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines whether the specified <see cref="Command"/> instances are considered equal. 
        /// </summary>
        /// <param name="current">The <see cref="Command"/> to compare.</param>
        /// <param name="other">The <see cref="Command"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(Command? current, Command? other)
        {
            if (current is null)
                return other is null;

            if (other is null)
                return false;

            // Compares only the Changed bit of the flags. The mapper-only members SymbolName,
            // LastSent and Hash do not take part.
            return current.GetType() == other.GetType()
                   && current.IsSet == other.IsSet
                   && current.Changed == other.Changed
                   && current.SubsymbolHandled == other.SubsymbolHandled
                   && current.ExtensionResult == other.ExtensionResult
                   && current.Options == other.Options
                   && current.Result == other.Result
                   && String.Equals(current.Name, other.Name, StringComparison.Ordinal)
                   && String.Equals(current.Mapping, other.Mapping, StringComparison.Ordinal)
                   && String.Equals(current.Domain, other.Domain, StringComparison.Ordinal)
                   && String.Equals(current.ResultString, other.ResultString, StringComparison.Ordinal)
                   && String.Equals(current.CustomerData, other.CustomerData, StringComparison.Ordinal)
                   && String.Equals(current.Path, other.Path, StringComparison.Ordinal)
                   && DateTime.Equals(current.ProcessedStart, other.ProcessedStart)
                   && DateTime.Equals(current.ProcessedEnd, other.ProcessedEnd)
                   && EqualityComparer<Value?>.Default.Equals(current.ReadValue, other.ReadValue)
                   && EqualityComparer<Value?>.Default.Equals(current.WriteValue, other.WriteValue)
                   && EqualityComparer<Value?>.Default.Equals(current.SymbolOptions, other.SymbolOptions)
                   && EqualityComparer<Value?>.Default.Equals(current.Paging, other.Paging)
                   && EqualityComparer<Value?>.Default.Equals(current.ExtensionData, other.ExtensionData)
                ;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Command"/> instances are considered unequal. 
        /// </summary>
        /// <param name="current">The <see cref="Command"/> to compare.</param>
        /// <param name="other">The <see cref="Command"/> to compare.</param>
        /// <returns>
        /// <see langword="false"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="true"/>.
        /// </returns>
        public static bool operator !=(Command? current, Command? other)
            => !(current == other);

        #endregion

        #region External

        /// <summary>
        /// Gets or sets the full name (including namespaces) of the symbol this command is for.
        /// </summary>
        public string Name
        {
            [return: NotNullIfNotNull(nameof(_name))]
            get { return _name; }
            set { _name.Value = value; }
        }

        /// <summary>
        /// Gets or sets the in context normalized name of the symbol this command is for.
        /// </summary>
        /// <remarks>
        /// Normalized name is basically a resolved version of the <see cref="Name"/>
        /// property, but imune against variable changes.
        /// </remarks>
        public string Mapping
        {
            [return: NotNullIfNotNull(nameof(_mapping))]
            get { return _mapping; }
            set { _mapping.Value = value; }
        }

        /// <summary>
        /// Gets or sets the domain that will be used for a message to the client.
        /// </summary>
        public string Domain
        {
            [return: NotNullIfNotNull(nameof(_domain))]
            get { return _domain; }
            set { _domain.Value = value; }
        }

        /// <summary>
        /// Gets or sets command-specific options.
        /// </summary>
        public CommandOption Options { get; set; }

        /// <summary>
        /// The extension stores here its command result.
        /// </summary>
        public ErrorValue Result
        {
            [return: NotNullIfNotNull(nameof(_result))]
            get { return _result; }
            set
            {
                // Only a different value marks the command as changed. This setter never clears
                // the flag, so once a result differs, Changed stays true until it is reset
                // explicitly.
                if (_result != value)
                {
                    Changed = true;
                }
                _result = value;
            }
        }

        /// <summary>
        /// The extension stores here is result value.
        /// </summary>
        public uint ExtensionResult { get; set; }

        /// <summary>
        /// Holds the result string of the command execution.
        /// </summary>
        public string ResultString
        {
            [return: NotNullIfNotNull(nameof(_resultString))]
            get { return _resultString; }
            set { _resultString.Value = value; }
        }

        /// <summary>
        /// Gets or sets the object buffer to store read and write data.
        /// </summary>
        /// <remarks>
        /// For read command requests, the server additionally provides type information about the
        /// channel.
        /// </remarks>
        public Value? ReadValue { get; set; }

        /// <summary>
        /// Gets or sets the object buffer to store read and write data.
        /// </summary>
        /// <remarks>
        /// For read command requests, the server additionally provides type information about the
        /// channel.
        /// </remarks>
        public Value? WriteValue { get; set; }

        /// <summary>
        /// Gets or sets the options provided through the command from the symbol of
        /// <see cref="SymbolProperty.Options"/>.
        /// </summary>
        /// <remarks>
        /// This is an optional JSON object value that can contain all options that are set in the set request.
        /// This is uninitialized until requested by the extension.
        /// </remarks>
        /// <see cref="HasSymbolOptions"/>
        public Value? SymbolOptions { get; set; }

        /// <summary>
        /// Gets a value indicating whether this command has symbol options.
        /// </summary>
        /// <seealso cref="SymbolOptions"/>
        public bool HasSymbolOptions
        {
            get
            {
                var options = SymbolOptions;
                // An empty value counts the same as no options.
                return options != null && !options.IsEmpty;
            }
        }

        /// <summary>
        /// Gets or sets the options provided through the command from the symbol of
        /// <see cref="SymbolProperty.Paging"/>.
        /// </summary>
        /// <remarks>
        /// This is an optional JSON object value that can contain all options that are set in the set request.
        /// This is uninitialized until requested by the extension.
        /// </remarks>
        /// <see cref="HasPaging"/>
        public Value? Paging { get; set; }

        /// <summary>
        /// Gets a value indicating whether this command has paging.
        /// </summary>
        /// <seealso cref="Paging"/>
        public bool HasPaging
        {
            get
            {
                var paging = Paging;
                // An empty value counts the same as no paging.
                return paging != null && !paging.IsEmpty;
            }
        }

        /// <summary>
        /// Gets or sets a user-defined text that will be forwarded the content of the
        /// <see cref="SymbolProperty.CustomerData"/> property of the symbol when processing a command.
        /// </summary>
        /// <remarks>
        /// This is uninitialized until requested by the extension.
        /// </remarks>
        public string CustomerData
        {
            [return: NotNullIfNotNull(nameof(_customerData))]
            get { return _customerData; }
            set { _customerData.Value = value; }
        }

        /// <summary>
        /// Gets or sets the optional object that holds extension specific data.
        /// </summary>
        public Value? ExtensionData { get; set; }

        #region Mapper

        /// <summary>
        /// Gets or sets the path to the symbol.
        /// </summary>
        public string Path
        {
            [return: NotNullIfNotNull(nameof(_path))]
            get { return _path; }
            set { _path.Value = value; }
        }

        /// <summary>
        /// Indicates whether the command has changed.
        /// </summary>
        /// <remarks>
        /// Changes are indicatd by changes on any of the following fields:
        /// <list type="bullet">
        ///     <item><description><see cref="Result"/></description></item>
        /// </list>
        ///
        /// Any change to this field will result in an update change to be communicated to the clien.
        /// </remarks>
        public bool Changed
        {
            // True while the Changed bit is present in the flags, regardless of any other bits.
            get => _flags.HasFlag(InternalCommandOption.Changed);
            set
            {
                if (value)
                {
                    // Changed and Unchanged are kept mutually exclusive. All other flag bits are
                    // preserved.
                    _flags = (_flags | InternalCommandOption.Changed) & ~InternalCommandOption.Unchanged;
                }
                else
                {
                    // The mirror case: sets Unchanged, drops Changed and leaves the remaining bits
                    // untouched.
                    _flags = (_flags | InternalCommandOption.Unchanged) & ~InternalCommandOption.Changed;
                }
            }
        }

        /// <summary>
        /// Sets the timestamp of when the extension started processing this command.
        /// </summary>
        internal void SetProcessedStart(DateTime processedStart)
            => ProcessedStart = processedStart;

        /// <summary>
        /// Sets the timestamp of when the extension stopped processing this command.
        /// </summary>
        internal void SetProcessedEnd(DateTime processedEnd)
            => ProcessedEnd = processedEnd;

        /// <summary>
        /// Sets the timestamp of when the extension started processing this command to
        /// the current steady time.
        /// </summary>
        public void SetProcessedStart()
            => SetProcessedStart(SteadyTime.Now);

        /// <summary>
        /// Sets the timestamp of when the extension stopped processing this command to
        /// the current steady time.
        /// </summary>
        public void SetProcessedEnd()
            => SetProcessedEnd(SteadyTime.Now);

        /// <summary>
        /// Gets or sets a value indicating whether a request was already handled by
        /// the extension where available.
        /// </summary>
        public bool SubsymbolHandled { get; set; }

        #endregion // Mapper

        #endregion // External

        #region Internal

        /// <summary>
        /// Gets the command mapper for this command.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommandMapper Mapper => this;

        #endregion // Internal

        #region IExchangeable

        /// <summary>
        /// Takes over the references of the other command's values, not copies. Paging,
        /// ExtensionData, IsSet and the mapper-only members keep their current values.
        /// </summary>
        void IExchangeable<Command>.Exchange(Command other) // IExchangeable<Command>
        {
            other.ThrowIfNull(nameof(other));

            Name = other.Name;
            Mapping = other.Mapping;
            Domain = other.Domain;
            Options = other.Options;
            // Going through the Result setter may set Changed here. The assignment further down
            // then overwrites that with the other command's flag, so the order of these two steps
            // matters.
            Result = other.Result;
            ExtensionResult = other.ExtensionResult;
            ResultString = other.ResultString;
            ReadValue = other.ReadValue;
            WriteValue = other.WriteValue;
            SymbolOptions = other.SymbolOptions;
            CustomerData = other.CustomerData;
            Path = other.Path;
            ProcessedStart = other.ProcessedStart;
            ProcessedEnd = other.ProcessedEnd;
            // Must stay after the Result assignment so the other command's Changed state wins.
            Changed = other.Changed;
            SubsymbolHandled = other.SubsymbolHandled;
        }

        #endregion // IExchangeable

        #region IObject

        /// <summary>
        /// Hashes the whole flag word, including bits that equality ignores.
        /// </summary>
        public override int GetHashCode()
            => HashCodeHelper<Value?>.Default.GenerateRecursive(
                _result,
                _flags,
                IsSet,
                SubsymbolHandled,
                ExtensionResult,
                Options,
                Name,
                Mapping,
                Domain,
                ResultString,
                CustomerData,
                Path,
                ProcessedStart,
                ProcessedEnd,
                ReadValue,
                WriteValue,
                SymbolOptions,
                Paging,
                ExtensionData
            );

        public override string ToString()
            => Name;

        #endregion

        #region ICommandMapper

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        InternalCommandOption ICommandMapper.Flags
        {
            // Gives raw access to all flag bits. Writing here bypasses the Changed/Unchanged
            // pairing kept by the Changed setter.
            get => _flags;
            set => _flags = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        long ICommandMapper.LastSent { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string ICommandMapper.SymbolName
        {
            [return: NotNullIfNotNull(nameof(_symbolName))]
            get { return _symbolName; }
            set { _symbolName.Value = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        uint ICommandMapper.Hash { get; set; }

        void ICommandMapper.SetPath(string path)
            => Path = path;

        void ICommandMapper.SetMapping(string mapping)
            => Mapping = mapping;

        void ICommandMapper.SetDomain(string domain)
            => Domain = domain;

        /// <summary>
        /// Routed through the property, so a different result marks the command as changed.
        /// </summary>
        void ICommandMapper.SetResult(ErrorValue result)
            => Result = result;

        void ICommandMapper.SetSymbolOptions(Value? options)
            => SymbolOptions = options;

        /// <summary>
        /// There is no member that sets IsSet back to true. Once a command is unset, only a new
        /// instance or a DeepCopy of a set one is set.
        /// </summary>
        void ICommandMapper.Unset()
            => IsSet = false;

        #endregion // ICommandMapper

        #region ICopyable

        /// <summary>
        /// Value members are deep copied and string members are duplicated, so the copy and this
        /// instance can be changed independently.
        /// </summary>
        public Command DeepCopy() // IDeepCopyable<Command>
        {
            var target = new Command()
            {
                ReadValue = ReadValue?.DeepCopy(),
                WriteValue = WriteValue?.DeepCopy(),
                SymbolOptions = SymbolOptions?.DeepCopy(),
                Paging = Paging?.DeepCopy(),
                CustomerData = String.Copy(CustomerData),
                ExtensionData = ExtensionData?.DeepCopy(),
                Domain = String.Copy(Domain),
                Name = String.Copy(Name),
                Mapping = String.Copy(Mapping),
                Path = String.Copy(Path),
                ResultString = String.Copy(ResultString),
                ProcessedStart = ProcessedStart,
                ProcessedEnd = ProcessedEnd,
                ExtensionResult = ExtensionResult,
                SubsymbolHandled = SubsymbolHandled,
                Options = Options,
                Result = Result,
                IsSet = IsSet,
            };

            ICommandMapper sourceMapper = this;
            ICommandMapper targetMapper = target;

            // The mapper members are explicit interface members, so they are only reachable
            // through the interface casts above.
            targetMapper.SymbolName = String.Copy(sourceMapper.SymbolName);
            targetMapper.LastSent = sourceMapper.LastSent;
            targetMapper.Hash = sourceMapper.Hash;
            // Must run after the initializer so the source flags replace any Changed bit that the
            // Result assignment set.
            targetMapper.Flags = sourceMapper.Flags;

            return target;
        }

        /// <summary>
        /// Shares the read, write and extension values with this instance. The strings get their own
        /// holders, so setting them on the copy leaves this instance unchanged.
        /// </summary>
        public Command ShallowCopy() // IShallowCopyable<Command>
        {
            var copy = MemberwiseClone() as Command;
            copy._name = new DefaultNonNullable<string>(String.Empty) { Value = _name.Value };
            copy._mapping = new DefaultNonNullable<string>(String.Empty) { Value = _mapping.Value };
            copy._domain = new DefaultNonNullable<string>(String.Empty) { Value = _domain.Value };
            copy._customerData = new DefaultNonNullable<string>(String.Empty) { Value = _customerData.Value };
            copy._path = new DefaultNonNullable<string>(String.Empty) { Value = _path.Value };
            copy._resultString = new DefaultNonNullable<string>(String.Empty) { Value = _resultString.Value };
            copy._symbolName = new DefaultNonNullable<string>(String.Empty) { Value = _symbolName.Value };
            return copy;
        }

        #endregion // ICopyable

        #region IEquatable

        public bool Equals(Command other) // IEquatable<Command>
            => this == other;

        public override bool Equals(object obj) // IEquatable<Command>
            => Equals(obj as Command);

        #endregion // IEquatable
    }
}
