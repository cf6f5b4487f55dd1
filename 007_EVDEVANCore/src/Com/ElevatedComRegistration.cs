using System.Globalization;
using Microsoft.Win32;

namespace EVDEVAN.Core.Com
{
    /// <summary>
    /// The registry entries that let a COM class be created elevated through the elevation
    /// moniker ("Elevation:Administrator!new:{clsid}"). Windows only.
    /// </summary>
    public static class ElevatedComRegistration
    {
        /// <summary>
        /// Marks the class as elevatable, gives it an AppID run by a surrogate (dllhost), and
        /// names the resource string (in the assembly's file, at localizedStringId) shown in the
        /// elevation prompt.
        /// </summary>
        public static void Register(string assemblyPath, string classGuid, string appIdGuid, int localizedStringId)
        {
            string clsid = "{" + classGuid + "}";
            string appid = "{" + appIdGuid + "}";
            using (RegistryKey class_key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                class_key.SetValue("AppID", appid);
                class_key.SetValue("LocalizedString", string.Format(CultureInfo.InvariantCulture, "@{0},-{1}", assemblyPath, localizedStringId));
                using (RegistryKey elevation_key = class_key.CreateSubKey("Elevation"))
                    elevation_key.SetValue("Enabled", 1, RegistryValueKind.DWord);
            }
            using (RegistryKey appid_key = Registry.ClassesRoot.CreateSubKey(@"AppID\" + appid))
                appid_key.SetValue("DllSurrogate", "");
        }

        public static void UnRegister(string assemblyPath, string classGuid, string appIdGuid)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{" + classGuid + @"}\Elevation", false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"AppID\{" + appIdGuid + "}", false);
        }
    }
}
