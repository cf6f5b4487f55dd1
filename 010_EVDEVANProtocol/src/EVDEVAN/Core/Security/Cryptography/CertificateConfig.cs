using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace EVDEVAN.Core.Security.Cryptography
{
    /// <summary>
    /// The certificate a listener offers its clients' secure sessions.
    /// </summary>
    public class CertificateConfig
    {
        public X509Certificate Certificate { get; set; }
    }

    /// <summary>
    /// Holds its own reference to a Windows certificate context (crypt32), released when it is
    /// collected. Windows only.
    /// </summary>
    public class GC_CertContext
    {
        private IntPtr gccc_context;

        public GC_CertContext(IntPtr certificateContext)
        {
            gccc_context = CertDuplicateCertificateContext(certificateContext);
        }

        ~GC_CertContext()
        {
            if (gccc_context != IntPtr.Zero)
                CertFreeCertificateContext(gccc_context);
        }

        public IntPtr Handle
        {
            get { return gccc_context; }
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertDuplicateCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);
    }
}
