using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVDEVAN.Win32
{
    /// <summary>
    /// Windows calls the WPF part uses. Windows only.
    /// </summary>
    public static class Interop
    {
        /// <summary>The system's text for a Win32 error code.</summary>
        public static string FormatMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOMAIN_CONTROLLER_INFO
        {
            public string DomainControllerName;
            public string DomainControllerAddress;
            public uint DomainControllerAddressType;
            public Guid DomainGuid;
            public string DomainName;
            public string DnsForestName;
            public uint Flags;
            public string DcSiteName;
            public string ClientSiteName;
        }

        private const uint DS_RETURN_FLAT_NAME = 0x80000000;

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, uint flags, out IntPtr domainControllerInfo);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// The NetBIOS name of the domain the machine belongs to; throws Win32Exception when it
        /// cannot be found.
        /// </summary>
        public static string GetMachineNetBiosDomainName(string machineName)
        {
            IntPtr info;
            int status = DsGetDcName(machineName, null, IntPtr.Zero, null, DS_RETURN_FLAT_NAME, out info);
            if (status != 0)
                throw new Win32Exception(status);
            try
            {
                return ((DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(info, typeof(DOMAIN_CONTROLLER_INFO))).DomainName;
            }
            finally
            {
                NetApiBufferFree(info);
            }
        }
    }
}
