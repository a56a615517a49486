/*
 * Keeps a byte buffer for a native binary object and converts it to and from byte arrays and
 * decimals. Setting Data copies the bytes into unmanaged memory that this object allocates, gives
 * that address to the native object and sets Size. Reading Data copies Size bytes back into a new
 * array. A dedicated lock guards the unmanaged buffer so that replacing it, reading it and
 * disposal never overlap. Disposal frees that buffer and, when owned, the native object.
 */
namespace TcHmiSrv {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    [Obsolete("Type 'TcHmiSrv.Binary' is obsolete. Use type 'byte[]' instead.")]
    public class Binary : System.IEquatable<Binary>, System.IDisposable {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private HandleRef swigCPtr;

      /// <summary>
      /// Number of ints in a decimal: 16 bytes / 4 = 4. This matches the array returned by
      /// decimal.GetBits and the array the decimal(int[]) constructor takes.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private const int IntegersInDecimal = (sizeof(decimal) / sizeof(int));

      /// <summary>
      /// Compares contents through ==, not references.
      /// </summary>
      public bool Equals(Binary other)
      {
        return this == other;
      }
      /// <summary>
      /// This class has no base class, so it stores the ownership flag itself.
      /// </summary>
      internal Binary(IntPtr cPtr, bool cMemoryOwn) {
        swigCMemOwn = cMemoryOwn;
        swigCPtr = new HandleRef(this, cPtr);
      }

      internal static HandleRef getCPtr(Binary obj) {
        return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
      }

      /// <summary>
      /// Finalizer path: frees the unmanaged buffer and any owned native object if Dispose was
      /// never called.
      /// </summary>
      ~Binary() {
        Dispose(false);
      }

      public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Takes the instance lock and then the same data lock Data uses, so disposal cannot free the
      /// buffer while Data is copying from or into it. Both pointers are zeroed after release, so
      /// repeated calls do nothing.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
        lock(this) {
          lock(_dataLock) {
            if (_data != IntPtr.Zero) {
              Marshal.FreeHGlobal(_data);
              _data = IntPtr.Zero;
            }

            if (swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                swigCMemOwn = false;
                TcHmiSrvExtPINVOKE.delete_Binary(swigCPtr);
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
          }
        }
      }

      public uint Size { 
        set {
          TcHmiSrvExtPINVOKE.Binary_size_set(swigCPtr, value);
        }
        get {   
          uint ret = TcHmiSrvExtPINVOKE.Binary_size_get(swigCPtr);
          return ret;
        } 
      }

      public byte[] Data { 
        set {
          lock(_dataLock) {
            // Each assignment frees the previous allocation, so at most one unmanaged buffer per
            // instance is live at a time.
            if (_data != IntPtr.Zero) {
              Marshal.FreeHGlobal(_data);
            }

            if (value == null) {
              _data = IntPtr.Zero;
            } else {
              // The method still owns the data so we have to copy it all the time.
              int len = value.Length;
              _data = Marshal.AllocHGlobal(len);
              Marshal.Copy(value, 0, _data, len);
            }

            // Size follows the new buffer, so Data never reads past it; set_binary then narrows
            // it to the requested length.
            TcHmiSrvExtPINVOKE.Binary_data_set(swigCPtr, _data);
            Size = value == null ? 0 : (uint)value.Length;
          }
        }
        get {  
          lock(_dataLock) {
            IntPtr buffer = TcHmiSrvExtPINVOKE.Binary_data_get(swigCPtr);
            if (buffer == IntPtr.Zero) {
              return null;
            } else {
              // Copies exactly Size bytes. With Size 0 and a non-null pointer the result is an
              // empty array, not null.
              byte[] ret = new byte[(int)Size];
              Marshal.Copy(buffer, ret, 0, ret.Length);
              return ret;
            }
          }
        } 
      }
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      [EditorBrowsable(EditorBrowsableState.Never)] protected bool swigCMemOwn;
      /// <summary>
      /// Creates a native binary that this wrapper owns and deletes on disposal.
      /// </summary>
      public Binary() : this(TcHmiSrvExtPINVOKE.new_Binary(), true) {
      }

      public bool Empty { get {
          bool ret = TcHmiSrvExtPINVOKE.Binary_Empty_get(swigCPtr);
          return ret;
        } 
      }

      public bool Valid { get {
          bool ret = TcHmiSrvExtPINVOKE.Binary_Valid_get(swigCPtr);
          return ret;
        } 
      }

      // === Helper methods ===

      /// <summary>
      /// Copies the given data to this instance.
      /// </summary>
      /// <param name="bytes">The data to copy.</param>
      /// <param name="length">The length of the data to copy.</param>
      public Binary(byte[] bytes, uint length) : this() {                
        set_binary(bytes, length);
      }

      /// <summary>
      /// Convert.ToUInt32 throws OverflowException for a negative length.
      /// </summary>
      public Binary(byte[] bytes, int length) : this(bytes, System.Convert.ToUInt32(length)) {
      }

      /// <summary>
      /// The null check runs before bytes.Length is read, so a null array raises
      /// ArgumentNullException rather than NullReferenceException.
      /// </summary>
      public Binary(byte[] bytes) : this(bytes ?? throw new System.ArgumentNullException(nameof(bytes)), bytes.Length) {
      }

      public static bool operator ==(Binary current, Binary other)
      {
        if ((object)current == null)
          return (object)other == null;
        else if ((object)other == null)
          return false;

        // Each Data read copies the buffer, so both arrays are taken once. Two binaries are equal
        // when the Empty and Valid flags match and either both buffers are null or they hold the
        // same bytes in order; a null buffer never equals an empty one.
        byte[] currentData = current.Data, otherData = other.Data;
        return current.Empty == other.Empty && current.Valid == other.Valid &&
          (currentData == null || otherData == null ? currentData == otherData : currentData.SequenceEqual(otherData));
      }

      public static bool operator !=(Binary current, Binary other)
      {
        return !(current == other);
      }

      public static implicit operator byte[](Binary value)
      {
        return value.Data;
      }

      public static implicit operator Binary(byte[] value)
      {
        return new Binary(value);
      }

      /// <summary>
      /// Size must be exactly 16. The bytes are read as four ints at offsets 0, 4, 8 and 12 in the
      /// machine's byte order, which mirrors the conversion from decimal below. A missing buffer
      /// yields zero.
      /// </summary>
      public static implicit operator decimal(Binary value)
      {
        if (value.Size != sizeof(decimal))
          throw new ArgumentException(string.Format("A decimal must be created from a binary string that contains exactly {0} bytes.", sizeof(decimal)),
            nameof(value));

        byte[] value_bytes = value.Data;
        if (value_bytes == null)
          return decimal.Zero;

        int[] ints = new int[IntegersInDecimal];
        for (int i = 0; i < IntegersInDecimal; i++)
        {
          ints[i] = BitConverter.ToInt32(value_bytes, i * sizeof(int));
        }

        return new decimal(ints);
      }

      /// <summary>
      /// Appends the four ints from decimal.GetBits at 4 bytes each, 16 bytes in all. For 1m the
      /// first int is 1 and the other three are 0. The cast then copies the array into a new Binary
      /// through the byte[] conversion.
      /// </summary>
      public static implicit operator Binary(decimal value)
      {
        List<byte> data = new List<byte>();
        foreach (var i in Decimal.GetBits(value))
        {
          data.AddRange(BitConverter.GetBytes(i));
        }

        return (Binary)data.ToArray();
      }

      // ====================

      public void set_binary(byte[] bytes, uint length) {        
        // A null array clears both the buffer and the size.
        if (bytes == null) {
          this.Data = null;
          this.Size = 0;
        } else {
          int datalen = bytes.Length;
          this.Data = bytes;
          // Data first stores the whole array with its full length, then Size is cut to the
          // requested length but never past the array. A 10-byte array with length 4 gives Size 4;
          // with length 20 it gives Size 10. Later reads of Data return only the first Size bytes.
          this.Size = (length > datalen) ? System.Convert.ToUInt32(datalen) : length;
        }
      }

      public void set_binary(byte[] bytes, int length) {
        set_binary(bytes, System.Convert.ToUInt32(length));
      }

      // Must not be serialized, it is local information only.
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private readonly object _dataLock = new object();

      /// <summary>
      /// Unmanaged buffer allocated by the Data setter and owned by this object; the native object
      /// receives only its address. Zero means there is no buffer.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private IntPtr _data = IntPtr.Zero;
    }
}
