using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace EVDEVAN.Win32.Api
{
    /// <summary>
    /// Marshals a string[] to and from a Windows multi-string (UTF-16 strings each ended by a
    /// null, the whole ended by one more null); null stays null.
    /// </summary>
    public class MarshalMultiString : ICustomMarshaler
    {
        private static readonly MarshalMultiString mms_instance = new MarshalMultiString();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return mms_instance;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;
            List<string> strings = new List<string>();
            string next;
            while ((next = Marshal.PtrToStringUni(pNativeData)).Length > 0)
            {
                strings.Add(next);
                pNativeData = IntPtr.Add(pNativeData, (next.Length + 1) * 2);
            }
            return strings.ToArray();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            string[] strings = managedObj as string[];
            if (strings == null)
                return IntPtr.Zero;
            StringBuilder sb = new StringBuilder();
            foreach (string s in strings)
                sb.Append(s).Append('\0');
            sb.Append('\0');
            return Marshal.StringToHGlobalUni(sb.ToString());
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
