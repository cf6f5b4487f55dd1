using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace EVDEVAN.Core.Com
{
    /// <summary>
    /// Creates COM objects elevated through the elevation moniker when this process is not
    /// elevated. Windows only.
    /// </summary>
    public static class ElevationManager
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct BIND_OPTS3
        {
            public int cbStruct;
            public int grfFlags;
            public int grfMode;
            public int dwTickCountDeadline;
            public int dwTrackFlags;
            public int dwClassContext;
            public int locale;
            public IntPtr pServerInfo;
            public IntPtr hwnd;
        }

        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetObject(string pszName, [In] ref BIND_OPTS3 pBindOptions, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        private const int CLSCTX_LOCAL_SERVER = 4;

        /// <summary>
        /// True when the class must be created elevated: on this machine, from a process that is
        /// not running as an administrator.
        /// </summary>
        public static bool GetIsElevationRequired<T>(string appId, string clsid, string machineName)
        {
            if (!string.IsNullOrEmpty(machineName) && machineName != "." &&
                !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// An instance of the class as T: through the elevation moniker when elevate is asked for
        /// and needed, otherwise created directly (on machineName when given).
        /// </summary>
        public static T GetInstance<T>(string appId, string clsid, string machineName, bool elevate)
        {
            Guid class_id = new Guid(clsid);
            if (elevate && GetIsElevationRequired<T>(appId, clsid, machineName))
            {
                BIND_OPTS3 options = new BIND_OPTS3 { cbStruct = Marshal.SizeOf(typeof(BIND_OPTS3)), dwClassContext = CLSCTX_LOCAL_SERVER };
                return (T)CoGetObject("Elevation:Administrator!new:{" + class_id + "}", ref options, typeof(T).GUID);
            }
            Type type = string.IsNullOrEmpty(machineName) ? Type.GetTypeFromCLSID(class_id) : Type.GetTypeFromCLSID(class_id, machineName);
            return (T)Activator.CreateInstance(type);
        }
    }
}
