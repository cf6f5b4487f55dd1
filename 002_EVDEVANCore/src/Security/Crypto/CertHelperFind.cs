/*
 * Finds a certificate in the helper's open store by its hash, given as a certificate, a hex string
 * or raw bytes. The first two forms are converted to bytes and passed to the byte-array overload.
 * That overload calls CertFindCertificateInStore and throws when nothing matches.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace EVDEVAN.Core.Security.Crypto
{
    public partial class CertHelper
    {
        private const int X509_PKCS7_ASN_ENCODING = 0x00010001;
        private const int CERT_FIND_HASH = 0x00010000;

        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct CRYPT_HASH_BLOB
        {
            public int cbData;
            public byte* pbData;
        }

        private unsafe _CERT_CONTEXT* FindCertificateInStoreByHashInternal(X509Certificate the_cert)
        {
            return FindCertificateInStoreByHashInternal(the_cert.GetCertHash());
        }

        /// <summary>
        /// the_hash: the certificate's SHA-1 hash in hexadecimal, as certificate tools show it
        /// (spaces allowed).
        /// </summary>
        private unsafe _CERT_CONTEXT* FindCertificateInStoreByHashInternal(string the_hash)
        {
            // Each byte comes from two hex digits, so "AB 12" becomes "AB12" and then 0xAB, 0x12.
            // Because of the integer division, an odd final digit is not read.
            string hex = the_hash.Replace(" ", "");
            byte[] hash = new byte[hex.Length / 2];
            for (int i = 0; i < hash.Length; i++)
                hash[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return FindCertificateInStoreByHashInternal(hash);
        }

        /// <summary>
        /// The certificate of the open store with this hash; throws when there is none.
        /// </summary>
        private unsafe _CERT_CONTEXT* FindCertificateInStoreByHashInternal(byte[] hash)
        {
            // The array is pinned so the blob's pointer stays valid while the native search reads
            // it.
            fixed (byte* hash_bytes = hash)
            {
                CRYPT_HASH_BLOB blob = new CRYPT_HASH_BLOB { cbData = hash.Length, pbData = hash_bytes };
                _CERT_CONTEXT* found = CryptoAPI.PICertFindCertificateInStore(cert_store_context, X509_PKCS7_ASN_ENCODING, 0,
                    CERT_FIND_HASH, (IntPtr)(&blob), null);
                // A null result means no certificate matched or the call failed. The last Win32
                // error is put into the inner exception's message in hex.
                if (found == null)
                {
                    throw new ApplicationException("CryptoAPI Error",
                        new Exception(string.Format("CertFindCertificateInStore result error {0:x}", Marshal.GetLastWin32Error())));
                }
                return found;
            }
        }
    }
}
