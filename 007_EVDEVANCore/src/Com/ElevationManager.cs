using System;
using System.Collections.Generic;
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

        private static readonly Dictionary<string, object> em_instances = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> em_elevated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when the class must be created elevated: on this machine, from a process that is
        /// not running as an administrator.
        /// </summary>
        public static bool GetIsElevationRequired<T>(string clsid, string interfaceId, string machineName)
        {
            if (!string.IsNullOrEmpty(machineName) && machineName != "." &&
                !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The instance of the class clsid as T for machineName, created on the first call: through
        /// the elevation moniker when elevate is asked for and needed, otherwise directly (on
        /// machineName when given). Later calls hand back the same instance, unless elevation is
        /// asked for and needed and it was not created elevated: the elevated one replaces it.
        /// </summary>
        public static T GetInstance<T>(string clsid, string interfaceId, string machineName, bool elevate)
        {
            lock (em_instances)
            {
                object instance;
                string key = clsid + "@" + machineName;
                bool elevated = elevate && GetIsElevationRequired<T>(clsid, interfaceId, machineName);
                if (!em_instances.TryGetValue(key, out instance) || (elevated && !em_elevated.Contains(key)))
                {
                    Guid class_id = new Guid(clsid);
                    if (elevated)
                    {
                        BIND_OPTS3 options = new BIND_OPTS3 { cbStruct = Marshal.SizeOf(typeof(BIND_OPTS3)), dwClassContext = CLSCTX_LOCAL_SERVER };
                        instance = CoGetObject("Elevation:Administrator!new:{" + class_id + "}", ref options, typeof(T).GUID);
                    }
                    else
                    {
                        Type type = string.IsNullOrEmpty(machineName) ? Type.GetTypeFromCLSID(class_id) : Type.GetTypeFromCLSID(class_id, machineName);
                        instance = Activator.CreateInstance(type);
                    }
                    em_instances[key] = instance;
                    if (elevated)
                        em_elevated.Add(key);
                }
                return (T)instance;
            }
        }
    }
}
