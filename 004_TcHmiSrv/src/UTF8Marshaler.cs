/*
 * Custom marshaler that converts between .NET strings and null-terminated UTF-8 buffers in
 * unmanaged memory. Managed-to-native encodes the string, allocates its byte length plus one with
 * AllocHGlobal and writes a trailing zero; CleanUpNativeData frees such buffers with FreeHGlobal.
 * Native-to-managed scans to the first zero byte and decodes the bytes before it. GetInstance
 * hands out one shared instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace TcHmiSrv
{
    internal class UTF8Marshaler : ICustomMarshaler
    {
        private static UTF8Marshaler s_instance;

        static readonly System.Text.Encoding s_utf8 = System.Text.Encoding.UTF8;
        static readonly object s_instanceLock = new object();

        #region ICustomMarshaler Members

        public void CleanUpManagedData(object managedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// -1 marks the native size as not fixed, since the buffer length depends on each string.
        /// </summary>
        public int GetNativeDataSize()
        {
            return -1;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }
            if (!(managedObj is string str))
            {
                throw new MarshalDirectiveException("UTF-8 marshaler must be used on a string.");
            }
            // преобразовать строку в UTF-8
            byte[] data = s_utf8.GetBytes(str);
            // Size counts bytes, not chars: "é" is one char but two UTF-8 bytes, so it needs 3
            // allocated bytes.
            int size = data.Length;

            // выделить неуправляемую память, которая будет содержать строку, дополнить array нулём
            IntPtr ptrStr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size + 1);

            // копировать массив в неуправляемую память
            System.Runtime.InteropServices.Marshal.Copy(data, 0, ptrStr, size);

            // The terminator is what lets native readers and MarshalNativeToManaged find the end
            // of the string.
            System.Runtime.InteropServices.Marshal.WriteByte(ptrStr + size, 0);
            return ptrStr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }
            unsafe
            {
                byte* walk = (byte*)pNativeData;

                // find the end of the string
                while (*walk != 0)
                {
                    walk++;
                }
                // Length counts the bytes before the terminator. For example, bytes 'A','B',0 give
                // 2, and a lone 0 gives an empty array and an empty string.
                int length = (int)(walk - (byte*)pNativeData);

                // выделить управляемый array чтобы прочитать этот текст
                byte[] bytes = new byte[length];

                System.Runtime.InteropServices.Marshal.Copy(pNativeData, bytes, 0, length);
                return s_utf8.GetString(bytes);
            }
        }

        #endregion
        /// <summary>
        /// The cookie is ignored. The lock ensures that concurrent first calls create only one
        /// instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            lock (s_instanceLock)
            {
                if (s_instance == null)
                {
                    s_instance = new UTF8Marshaler();
                }
            }
            return s_instance;
        }
    }
}
