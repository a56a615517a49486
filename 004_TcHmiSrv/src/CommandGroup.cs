/*
 * Exposes a native command group as a mutable IList<Command>, forwarding every call through
 * TcHmiSrvExtPINVOKE to the native object held in swigCPtr. The list members turn int indexes into
 * native iterators with GetPosition and then call the lowercase insert, remove and clear methods.
 * Add, Clear, Insert and RemoveAt also bump a locked version counter, which is exposed through
 * IVersionable. Reading goes through CommandListEnumerator, which walks from BeginVector to
 * EndVector with the iterator's ++ operator; Contains, IndexOf and CopyTo are all built on that
 * enumeration. After a native call that can fail, any pending native exception is rethrown on the
 * managed side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static System.Convert;

namespace TcHmiSrv
{
    public class CommandGroup : IObject, IEquatable<CommandGroup>, IList<Command>, IVersionable
    {
        /// <summary>
        /// Pointer to the native group typed as a command group, kept apart from the upcast pointer
        /// that the IObject base holds; Dispose resets it to zero.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HandleRef swigCPtr;

        /// <summary>
        /// Special value that is returned by <see cref="IndexOf(Command)"/> if the specified 
        /// <paramref name="item"/> is not found in this collection. 
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int ItemNotFound = -1;      

        /// <summary>
        /// Stores the version of this collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint _version;

        /// <summary>
        /// Provides thread-safe access to the <see cref="_version"/> number of this collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _versionLock = new object();

        /// <summary>
        /// Determines whether this instance and another specified command group object have the same value.
        /// </summary>
        /// <param name="other">Command to compare to this instance.</param>
        /// <returns>true if the value of the <paramref name="other"/> parameter 
        /// is the same as the value of this instance; otherwise, false.</returns>
        public bool Equals(CommandGroup other)
        {
            return this == other;
        }

        /// <summary>
        /// The base gets the pointer cast up to its native base type, and this class keeps the
        /// original, so both the inherited and the group-specific native calls get the pointer type
        /// they expect. cMemoryOwn decides whether Dispose deletes the native object.
        /// </summary>
        internal CommandGroup(IntPtr cPtr, bool cMemoryOwn) : base(TcHmiSrvExtPINVOKE.CommandGroup_SWIGUpcast(cPtr), cMemoryOwn)
        {
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(CommandGroup obj)
        {
            // A null wrapper maps to a zero handle, so native calls receive a null pointer instead
            // of a NullReferenceException being raised here.
            return ReferenceEquals(obj, null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    // The ownership flag is cleared before the native delete and the handle is
                    // zeroed after it, so a second Dispose, from the finalizer or a caller,
                    // deletes nothing.
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        TcHmiSrvExtPINVOKE.delete_CommandGroup(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                // The base is disposed in every case, even when this handle was already zero.
                base.Dispose(disposing);
            }
        }

        public CommandGroup() : this(TcHmiSrvExtPINVOKE.new_CommandGroup__SWIG_0(), true)
        {
        }

        public CommandGroup(string name) : this(TcHmiSrvExtPINVOKE.new_CommandGroup__SWIG_1(name), true)
        {
        }

        /// <summary>
        /// Copies the native group; a failure during the native copy surfaces as the pending
        /// exception thrown below.
        /// </summary>
        public CommandGroup(CommandGroup other) : this(TcHmiSrvExtPINVOKE.new_CommandGroup__SWIG_2(getCPtr(other)), true)
        {
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
        }

        public static bool operator ==(CommandGroup current, CommandGroup other)
        {
            // Null checks happen on the managed side, so two null references are equal and a
            // single null is unequal without any native call; otherwise the native comparison
            // decides.
            if (ReferenceEquals(current, null))
                return ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return false;

            bool ret = TcHmiSrvExtPINVOKE.CommandGroup___equal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public static bool operator !=(CommandGroup current, CommandGroup other)
        {
            if (ReferenceEquals(current, null))
                return !ReferenceEquals(other, null);
            if (ReferenceEquals(other, null))
                return true;

            bool ret = TcHmiSrvExtPINVOKE.CommandGroup___inequal__(getCPtr(current), getCPtr(other));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns a wrapper marked as not owning its native element, with no managed range check
        /// on index.
        /// </summary>
        private Command get_by_index(uint index)
        {
            Command ret = new Command(TcHmiSrvExtPINVOKE.CommandGroup_get_by_index(swigCPtr, index), false);
            return ret;
        }

        /// <summary>
        /// Inserts before position and returns a new owning iterator from the native call. It does
        /// not change the version number, unlike Add and Insert.
        /// </summary>
        public CommandVectorIterator insert(CommandVectorIterator position, Command command)
        {
            CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandGroup_insert(swigCPtr, CommandVectorIterator.getCPtr(position), Command.getCPtr(command)), true);
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns a new owning iterator for index; GetPosition treats a null result, or one equal
        /// to EndVector, as out of range.
        /// </summary>
        public CommandVectorIterator find(uint index)
        {
            CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandGroup_find(swigCPtr, index), true);
            return ret;
        }

        /// <summary>
        /// Returns the native error value instead of throwing; RemoveAt turns anything other than
        /// HMI_SUCCESS into an InvalidOperationException.
        /// </summary>
        public ErrorValue remove(CommandVectorIterator position)
        {
            ErrorValue ret = (ErrorValue)TcHmiSrvExtPINVOKE.CommandGroup_remove(swigCPtr, CommandVectorIterator.getCPtr(position));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void reserve(uint size)
        {
            TcHmiSrvExtPINVOKE.CommandGroup_reserve(swigCPtr, size);
        }

        /// <summary>
        /// Clears natively without changing the version number; Clear is the list member that also
        /// bumps it.
        /// </summary>
        public void clear()
        {
            TcHmiSrvExtPINVOKE.CommandGroup_clear(swigCPtr);
        }

        public bool swap(CommandGroup arg0)
        {
            bool ret = TcHmiSrvExtPINVOKE.CommandGroup_swap(swigCPtr, getCPtr(arg0));
            if (TcHmiSrvExtPINVOKE.SWIGPendingException.Pending) throw TcHmiSrvExtPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public string Domain
        {
            get
            {
                string ret = TcHmiSrvExtPINVOKE.CommandGroup_Domain_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.CommandGroup_Domain_set(swigCPtr, value);
            }
        }

        public uint Result
        {
            get
            {
                uint ret = TcHmiSrvExtPINVOKE.CommandGroup_Result_get(swigCPtr);
                return ret;
            }
            set
            {
                TcHmiSrvExtPINVOKE.CommandGroup_Result_set(swigCPtr, value);
            }
        }

        /// <summary>
        /// Each read creates a new non-owning iterator wrapper, so compare positions with == and
        /// not by reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CommandVectorIterator BeginVector
        {
            get
            {
                CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandGroup_BeginVector_get(swigCPtr), false);
                return ret;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CommandVectorIterator EndVector
        {
            get
            {
                CommandVectorIterator ret = new CommandVectorIterator(TcHmiSrvExtPINVOKE.CommandGroup_EndVector_get(swigCPtr), false);
                return ret;
            }
        }

        public bool Empty
        {
            get
            {
                bool ret = TcHmiSrvExtPINVOKE.CommandGroup_Empty_get(swigCPtr);
                return ret;
            }
        }

        public uint Size
        {
            get
            {
                uint ret = TcHmiSrvExtPINVOKE.CommandGroup_Size_get(swigCPtr);
                return ret;
            }
        }

        public bool IsSet
        {
            get
            {
                bool ret = TcHmiSrvExtPINVOKE.CommandGroup_IsSet_get(swigCPtr);
                return ret;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CommandGroupMapper Mapper
        {
            get
            {
                IntPtr cPtr = TcHmiSrvExtPINVOKE.CommandGroup_Mapper_get(swigCPtr);
                // Null when the native side returns a zero pointer.
                CommandGroupMapper ret = (cPtr == IntPtr.Zero) ? null : new CommandGroupMapper(cPtr, false);
                return ret;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int SizeCore
        {
            get
            {
                // Convert.ToInt32 throws OverflowException if the native size exceeds
                // int.MaxValue, and Count inherits that behaviour.
                return ToInt32(Size);
            }
        }

        public Command this[uint index]
        {
            get
            {
                return get_by_index(index);
            }
            set
            {
                // A replacement is a removal followed by an insert at the same position, so the
                // version is incremented twice, and an out-of-range index throws from RemoveAt
                // before anything is inserted. For example, with 3 commands, setting index 1
                // removes the second command, leaving 2, and then inserts the new one before the
                // command that is now at 1.
                int position = ToInt32(index);
                RemoveAt(position);
                Insert(position, value);
            }
        }

        public int Count
        {
            get
            {
                return SizeCore;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        Command IList<Command>.this[int index]
        {
            get
            {
                // Convert.ToUInt32 throws OverflowException for a negative index, so negative
                // indexes never reach the native call.
                return this[ToUInt32(index)];
            }
            set
            {
                this[ToUInt32(index)] = value;
            }
        }

        public void Add(Command item)
        {
            // The version is bumped before the native insert, so it changes even if the insert
            // throws.
            IncrementVersion();
            // Inserting before EndVector appends the item at the end.
            insert(EndVector, item);
        }

        public void Clear()
        {
            IncrementVersion();
            clear();
        }

        public bool Contains(Command item)
        {
            // Scans in order through the enumerator and compares items with Command's == operator;
            // an empty group returns false.
            foreach (Command command in (IEnumerable<Command>)this)
            {
                if (command == item)
                    return true;
            }
            return false;
        }

        public void CopyTo(Command[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            // Commands are first gathered into a list so that List.CopyTo performs the range and
            // capacity checks on array and arrayIndex.
            List<Command> commands = new List<Command>(SizeCore);
            foreach (Command command in (IEnumerable<Command>)this)
            {
                commands.Add(command);
            }
            commands.CopyTo(array, arrayIndex);
        }

        public int IndexOf(Command item)
        {
            int index = 0;
            // A linear scan that returns the position of the first match, so with duplicates the
            // earliest index wins.
            foreach (Command command in (IEnumerable<Command>)this)
            {
                if (command == item)
                    return index;
                index++;
            }
            return ItemNotFound;
        }

        public void Insert(int index, Command item)
        {
            IncrementVersion();
            // Index may equal Count, in which case GetPosition returns EndVector and the item is
            // appended. For example, with 3 commands, Insert(3, c) appends, while Insert(0, c)
            // inserts before the current first command.
            insert(GetPosition(index), item);
        }

        public bool Remove(Command item)
        {
            // Only the first equal command is deleted, by index, and the version changes only when
            // a match is found.
            int index = IndexOf(item);
            if (index == ItemNotFound)
                return false;

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            // Bumped before the position lookup, so an out-of-range index still changes the
            // version before the exception is thrown.
            IncrementVersion();
            ErrorValue result = remove(GetPosition(index));
            if (result != ErrorValue.HMI_SUCCESS)
                throw new InvalidOperationException(string.Format("Removing command failed with error '{0}'.", result));
        }

        IEnumerator<Command> IEnumerable<Command>.GetEnumerator()
        {
            return GetListEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetListEnumerator();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        uint IVersionable.Version
        {
            get
            {
                // Reads and increments share _versionLock, so a reader always sees a whole value.
                lock (_versionLock)
                {
                    return _version;
                }
            }
        }

        private void IncrementVersion()
        {
            lock (_versionLock)
            {
                _version++;
            }
        }

        private CommandVectorIterator GetPosition(uint index)
        {
            // Size itself is accepted and mapped to EndVector so that insertion at the end works;
            // RemoveAt with an index equal to Count also receives EndVector here and passes it on
            // to the native remove.
            if (index == Size)
                return EndVector;

            CommandVectorIterator position = find(index);
            // A null iterator, or one equal to the end iterator, from find means the index is not
            // inside the group.
            if (ReferenceEquals(position, null) || position == EndVector)
                throw new ArgumentOutOfRangeException("index", index, "Index was out of range. Must be non-negative and less than the size of the collection.");

            return position;
        }

        private CommandVectorIterator GetPosition(int index)
        {
            // A negative index makes Convert.ToUInt32 throw OverflowException, so it never reaches
            // the ArgumentOutOfRangeException check.
            return GetPosition(ToUInt32(index));
        }

        private IEnumerator<Command> GetListEnumerator()
        {
            return new CommandListEnumerator(this);
        }

        /// <summary>
        /// Steps a native iterator from BeginVector to EndVector; _current and Collection come from
        /// the Enumerator base.
        /// </summary>
        private sealed class CommandListEnumerator : Enumerator<CommandGroup, Command, CommandVectorIterator>
        {
            public CommandListEnumerator(CommandGroup commands) : base(commands)
            {
            }

            public override Command Current
            {
                get
                {
                    // Before the first MoveNext no iterator exists, so reading Current at that
                    // point throws.
                    if (ReferenceEquals(_current, null))
                        throw new InvalidOperationException("Enumeration not started.");

                    return _current.Current;
                }
            }

            protected override bool MoveNext()
            {
                // The first call starts at BeginVector; each later call replaces _current with the
                // new iterator returned by ++. Iteration ends when the native == check finds the
                // iterator equal to EndVector.
                if (ReferenceEquals(_current, null))
                    _current = Collection.BeginVector;
                else
                    _current++;

                return _current != Collection.EndVector;
            }
        }
    }
}
