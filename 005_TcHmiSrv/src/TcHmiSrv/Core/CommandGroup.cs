using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TcHmiSrv.Core.Duplication;
using Internals.Collections.Generic.Extensions;
using Internals.Functions;
using Internals.Reference;
using TcHmiSrv.Core.Substitution;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// Holds the information for a set of commands.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class serves two purposes; first it holds the command user data for a set of the commands.
    /// Second it serves as a mapper object on its own.
    /// </para>
    /// </remarks>
    public partial class CommandGroup
        : ICollection, IExchangeable<CommandGroup>, ICommandGroupMapper, IList<Command>
        , ICopyable<CommandGroup> // ICopyable<CommandGroup>, IDeepCopyable<CommandGroup>, IShallowCopyable<CommandGroup>, IEquatable<CommandGroup>
    {
        /// <summary>
        /// Holds the commands.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IList<Command> _commands;

        #region Constructors

        /// <summary>
        /// Unpacks the domain and list pair so one helper can validate the source before the main
        /// constructor runs.
        /// </summary>
        CommandGroup((string, IList<Command>) tuple)
            : this(tuple.Item1, tuple.Item2)
        {}

        /// <summary>
        /// Reuses the other group's list instance rather than copying it, so adds and removes show
        /// up in both groups.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected CommandGroup(CommandGroup commands)
            : this(CreateTuple(commands))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class.
        /// </summary>
        public CommandGroup()
            : this(string.Empty, new List<Command>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class.
        /// </summary>
        public CommandGroup(string domain)
            : this(domain, new List<Command>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class.
        /// </summary>
        public CommandGroup(IList<Command> commands)
            : this(string.Empty, commands)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class.
        /// </summary>
        public CommandGroup(IEnumerable<Command> commands)
            : this(new List<Command>(commands))
        { }

        /// <summary>
        /// Holds the domain.
        /// </summary>
        [return: NotNullIfNotNull(nameof(_domain))]
        public string Domain
        {
            get => _domain;
            set => _domain.Value = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DefaultNonNullable<string> _domain;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class.
        /// </summary>
        public CommandGroup(string domain, IEnumerable<Command> commands)
            : this(domain, new List<Command>(commands))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandGroup"/> class that holds the
        /// specified list itself, not a copy of it.
        /// </summary>
        public CommandGroup(string domain, IList<Command> commands)
        {
            _domain = new DefaultNonNullable<string>(string.Empty) { Value = domain };
            _commands = commands.ThrowIfNull(nameof(commands));
        }

        #endregion

        #region List

        /// <summary>
        /// Gets or sets the capacity of this instance, which is the allocated length of the internal list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Capacity
        {
            // Reports 0 when the backing list is not a List<Command>.
            get => (_commands as List<Command>)?.Capacity ?? 0;
            set
            {
                // Any other list type silently ignores the new capacity.
                if (_commands is List<Command> commands)
                    commands.Capacity = value;
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Gets an <see cref="ICommandGroupMapper"/> instance that represents this instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommandGroupMapper Mapper => this;

        #endregion // Internal

        #region ICollection

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSynchronized { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public object SyncRoot { get; }

        #endregion

        #region External

        /// <summary>
        /// Holds the result of the operation.
        /// </summary>
        public uint Result { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty => _commands.IsEmptyGenericCollection();

        /// <summary>
        /// Indicates if this instance has been set from its default value.
        /// </summary>
        public bool IsSet { get; internal set; }

        #endregion

        #region IExchangeable

        /// <summary>
        /// Builds a new list holding the same Command objects as the other group. Later adds and
        /// removes do not affect the other group, but edits to the commands themselves do. IsSet is
        /// left unchanged.
        /// </summary>
        void IExchangeable<CommandGroup>.Exchange(CommandGroup other) // IExchangeable<CommandGroup>
        {
            other.ThrowIfNull(nameof(other));

            _commands = new List<Command>(other);

            Domain = other.Domain;
            Result = other.Result;
        }

        #endregion

        #region Helpers

        static (string, IList<Command>) CreateTuple(CommandGroup commands)
        {
            commands.ThrowIfNull(nameof(commands));

            // Returns the list reference itself, so the constructed group shares storage with the
            // source group.
            return (commands._domain, commands._commands);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines whether the specified <see cref="CommandGroup"/> instances are considered equal. 
        /// </summary>
        /// <param name="current">The <see cref="CommandGroup"/> to compare.</param>
        /// <param name="other">The <see cref="CommandGroup"/> to compare.</param>
        /// <returns>
        /// <see langword="true"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(CommandGroup? current, CommandGroup? other)
        {
            if (current is null)
                return other is null;

            if (other is null)
                return false;

            // SequenceEqual uses Command value equality and depends on order, so the same commands
            // in a different order make the groups unequal.
            return current.GetType() == other.GetType()
                   && current.IsSet == other.IsSet
                   && current.IsEmpty == other.IsEmpty
                   && current.Result == other.Result
                   && String.Equals(current.Domain, other.Domain, StringComparison.Ordinal)
                   && current.SequenceEqual(other)
                ;
        }

        /// <summary>
        /// Determines whether the specified <see cref="CommandGroup"/> instances are considered
        /// unequal. 
        /// </summary>
        /// <param name="current">The <see cref="CommandGroup"/> to compare.</param>
        /// <param name="other">The <see cref="CommandGroup"/> to compare.</param>
        /// <returns>
        /// <see langword="false"/> if the values of <paramref name="current"/> and
        /// <paramref name="other"/> are considered equal; otherwise, <see langword="true"/>.
        /// </returns>
        public static bool operator !=(CommandGroup? current, CommandGroup? other)
            => !(current == other);

        #endregion

        #region Object

        public void AddRange(IEnumerable<Command> commands)
        {
            // Adds the commands one by one when the backing list is not a List<Command>.
            if (_commands is List<Command> commandList)
                commandList.AddRange(commands);
            else
                foreach (var command in commands)
                    _commands.Add(command);
        }

        public void RemoveRange(int index, int count)
        {
            // Does nothing when the backing list is not a List<Command>. Otherwise List range
            // checks apply to index and count.
            if (_commands is List<Command> commandList)
                commandList.RemoveRange(index, count);
        }

        /// <summary>
        /// Includes the commands, so adding, removing or changing a command changes the hash.
        /// </summary>
        public override int GetHashCode()
            => HashCodeHelper.Default.GenerateRecursive(
                IsSet,
                Result,
                Domain,
                HashCodeHelper.Default.Generate(_commands, true)
            );

        #endregion

        #region ICollection

        /// <summary>
        /// The cast throws InvalidCastException for any array that is not a Command[].
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
            => CopyTo((Command[])array, index);

        #endregion

        #region ICommandGroupMapper

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        MapperChangeState ICommandGroupMapper.ChangeState { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CommandGroupFlags ICommandGroupMapper.Flags { get; set; }

        void ICommandGroupMapper.Unset()
            => IsSet = false;

        #endregion

        #region IList

        public int Count => _commands.Count;

        /// <summary>
        /// Reflects the backing list, which may be read-only when a caller supplied one.
        /// </summary>
        public bool IsReadOnly => Internals.Collections.Generic.Extensions.CollectionExtensions.IsReadOnly(_commands);

        public Command this[int index]
        {
            get => _commands[index];
            set => _commands[index] = value;
        }

        public int IndexOf(Command item)
            => _commands.IndexOf(item);

        public void Insert(int index, Command item)
            => _commands.Insert(index, item);

        public void RemoveAt(int index)
            => _commands.RemoveAt(index);

        public void Add(Command item)
            => _commands.Add(item);

        public void Clear()
            => _commands.Clear();

        bool ICollection<Command>.Contains(Command item)
            => Contains(item);

        public bool Contains(Command item)
            => _commands.Contains(item);

        public void CopyTo(Command[] array, int arrayIndex)
            => _commands.CopyTo(array, arrayIndex);

        bool ICollection<Command>.Remove(Command item)
            => Remove(item);

        public bool Remove(Command item)
            => _commands.Remove(item);

        #endregion

        #region IEnumerable

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerator<Command> GetEnumerator()
            => _commands.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();

        #endregion

        #region ICopyable

        /// <summary>
        /// The new group starts with IsSet at its default, which is not copied from this instance.
        /// </summary>
        public CommandGroup DeepCopy() // IDeepCopyable<CommandGroup>
        {
            var target = new CommandGroup()
            {
                Domain = String.Copy(Domain),
                Result = Result,
            };

            Duplication.Extensions.CollectionExtensions.DeepCopy(_commands, target);

            return target;
        }

        /// <summary>
        /// Shares the command list, so adds and removes through the copy affect this group as well.
        /// The domain gets its own holder, so setting it on the copy leaves this group unchanged.
        /// </summary>
        public CommandGroup ShallowCopy() // IShallowCopyable<CommandGroup>
        {
            var copy = MemberwiseClone() as CommandGroup;
            copy._domain = new DefaultNonNullable<string>(string.Empty) { Value = _domain.Value };
            return copy;
        }

        #endregion // ICopyable

        #region IEquatable

        public bool Equals(CommandGroup other) // IEquatable<CommandGroup>
            => this == other;

        public override bool Equals(object obj) // IEquatable<CommandGroup>
            => Equals(obj as CommandGroup);

        #endregion
    }
}
