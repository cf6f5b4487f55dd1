using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EVDEVAN.Core.Security.Crypto
{
    #region CryptoAPI

    /// <summary>
    /// Crypto API External functions.  This is the main hook to the 
    /// Win32 certificate and crypto system.
    /// </summary>
    public class CryptoAPI
    {

        /// <summary>
        /// Closes a certificate store.
        /// </summary>
        /// <param name="hCertStore">handle of cert store</param>
        /// <param name="dwFlags">any flags, currently unused</param>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint =
            "CertCloseStore")]
        public static extern Int32 PICertCloseStore(IntPtr hCertStore, Int32 dwFlags);





        /// <summary>
        /// Enumerates the certificates within a store.
        /// </summary>
        /// <param name="hCertStore">Handle of the store</param>
        /// <param name="pPrevCertContext">Previous cert, or null = beginning</param>
        /// <returns>Pointer to next cert</returns>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint =
            "CertEnumCertificatesInStore")]
        public unsafe static extern _CERT_CONTEXT* PICertEnumCertificatesInStore(void *hCertStore,
            _CERT_CONTEXT *pPrevCertContext);

        /// <summary>
        /// Finds a certificate in a store based on a search string
        /// </summary>
        /// <param name="hCertStore">Handle to cert store</param>
        /// <param name="dwCertEncodingType">Encoding type of store</param>
        /// <param name="dwFindFlags">Any flags</param>
        /// <param name="dwFindType">Type of find to be done</param>
        /// <param name="pvFindPara">Pointer to search parameter</param>
        /// <param name="pPrevCertContext">Pointer to prior cert</param>
        /// <returns>Found cert pointer</returns>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint =
            "CertFindCertificateInStore")]
        public unsafe static extern _CERT_CONTEXT* PICertFindCertificateInStore(void* hCertStore,
                Int32 dwCertEncodingType, Int32 dwFindFlags, Int32 dwFindType, IntPtr
                pvFindPara, _CERT_CONTEXT* pPrevCertContext);






        /// <summary>
        /// This function frees the resources of a cert. context.
        /// </summary>
        /// <param name="cert_context">Certificate Context</param>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, EntryPoint =
            "CertFreeCertificateContext")]
        public static unsafe extern Int32 PICertFreeCertificateContext(_CERT_CONTEXT *cert_context);






        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, 
            SetLastError = true, EntryPoint = "CertOpenStore")]
        public unsafe static extern void* PICertOpenStore(sbyte* provider, 
            uint encoding, IntPtr hProv, uint flags, 
            String container);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode,
            SetLastError = true, EntryPoint = "CertOpenStore")]
        public unsafe static extern void* PICertOpenStore(IntPtr provider, uint encoding, IntPtr hProv,
            uint flags, String container);

        /// <summary>
        /// Opens a System Store.  This is one of the main system stores opened 
        /// per login and provides a means to find all of the personal certificates.
        /// </summary>
        /// <param name="hProv">Crypto Provider, generally NULL</param>
        /// <param name="container">The container containing the certificates.</param>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, 
            SetLastError = true, EntryPoint = "CertOpenSystemStoreW")]
        public static extern Int32 PICertOpenSystemStore(IntPtr hProv, String container);






        /// <summary>
        /// Acquires a handle to access CryptoAPI
        /// </summary>
        /// <param name="phProv">Pointer to location to return a handle to the provider.</param>
        /// <param name="pszContainer">String of containers separated by ':'.</param>
        /// <param name="pszProvider">String of provider containers to use.</param>
        /// <param name="dwProvType">Crypto Provider Type to be used.</param>
        /// <param name="dwFlags">Flags indicating how to get access to the provider.</param>
        /// <returns>Provider handle in phProv, return non-zero on success, 0 on error.</returns>
        [DllImport("advapi32.dll", SetLastError = true, 
            CharSet = CharSet.Unicode, EntryPoint = "CryptAcquireContextW")]
        public unsafe static extern Int32 PICryptAcquireContext(UInt32* phProv, char* pszContainer,
                char* pszProvider, Int32 dwProvType, Int32 dwFlags);


    } // end of CryptoAPI
    #endregion

    #region CertHelper

	/// <summary>
	/// This class is an abstraction layer used to encapsulate the CryptoAPI as exported by crypft32
	/// </summary>
	public partial class CertHelper : MarshalByRefObject, IDisposable
	{

		#region constants

        /// <summary>
        /// Various flags used to open a certificate store.
        /// </summary>
        public enum StoreOpenFlags: long
        {
            /// <summary>
            /// Access the current user's certificate storage
            /// </summary>
            Current_User = 65536,

            /// <summary>
            /// Access the local machine's certificate storage
            /// </summary>
            Local_Machine = 131072,

            /// <summary>
            /// Access the current service's certifcate storage
            /// </summary>
            Current_Service = 262144,

            /// <summary>
            /// Open an existing store, don't create a new one
            /// </summary>
            Open_Existing = 16384,
        } // end of StoreOpenFlags

        #endregion




		#region private variables
        //Handle to the cert store open
        private unsafe void* cert_store_context;

		//Cert Collection
		private X509CertificateCollection cert_collection;
        #endregion

        



        /// <summary>
        /// Find the .net IIS SSL Cert
        /// </summary>
        /// <param name="the_store">store pointert</param>
        /// <returns>pointer to a cert</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        static unsafe bool FindIISSSLCertificate(void *the_store)
        {
            // Returns true without examining the store.
            return true;
        }






        /// <summary>
        /// Opens a store with a given machine name, and IIS web host machine index.
        /// </summary>
        /// <param name="machine_name">Machine name</param>
        /// <param name="web_index">http://index</param>
        /// <returns>Store handle</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        static bool OpenIISSSLStore(string machine_name, string web_index)
        {
            // Returns true without opening any store.
            return true;
        }


		/// <summary>
		/// Constructor for the cert helper.
		/// </summary>
        public unsafe CertHelper()
        {
            // No store is open until OpenStore or OpenSystemStore succeeds, and CloseStore does
            // nothing while this is null.
            cert_store_context = null;
            cert_collection = null;
        } // end of constructor



		/// <summary>
        /// Closes the current store, no flags currently used, passes 0
        /// </summary>
        private void InternalClose()
        {
            // Flag value 0 asks for a plain close, with no forced freeing of contexts that are
            // still open.
            CloseStore(0);
        }






        /// <summary>
        /// Overloaded FindCertificateInStore to search for certificate by hash
        /// </summary>
        /// <param name="the_cert"></param>
        /// <returns>X509Certificate</returns>
        public unsafe X509Certificate X509CertificateInStoreByHash(X509Certificate the_cert)
        {
            IntPtr the_ptr;

            // The lookup helper returns a raw context pointer that X509Certificate wraps through
            // its IntPtr constructor.
            _CERT_CONTEXT *tmp =  FindCertificateInStoreByHashInternal(the_cert);
            the_ptr = new IntPtr(tmp);
            return new X509Certificate(the_ptr);
        } //end of FindCertificateByHash





        /// <summary>
        /// Overloaded FindCertificateInStore to search for certificate by hash
        /// </summary>
        /// <param name="the_hash"></param>
        /// <returns>X509Certificate</returns>
        public unsafe X509Certificate X509CertificateInStoreByHash(string the_hash)
        {
            IntPtr tmp;

            tmp = new IntPtr(FindCertificateInStoreByHashInternal(the_hash));
            return new X509Certificate(tmp);
        }




        
		/// <summary>
        /// Close the certificate store.
		/// </summary>
        public unsafe void CloseStore(Int32 dwFlags)
        {
            // Closing is skipped when no store is open, so calling CloseStore twice is harmless.
            void *tmp = cert_store_context;
            if (tmp != null)
            {
                // CertCloseStore returns 0 on failure; the error is read straight away, since any
                // later call could overwrite the last Win32 error.
                if (CryptoAPI.PICertCloseStore((IntPtr)tmp, dwFlags) == 0)
				{
                    Int32 err = Marshal.GetLastWin32Error();
					throw new ApplicationException("CryptoAPI Error", 
						new Exception(string.Format(
						"CertCloseStore result error {0:x}", err.ToString())));
				}
                // The handle is cleared only after a successful close, so a failed close leaves it
                // in place for another try.
                cert_store_context = (void *) 0;
            } //end of tmp null check
        } //end of Close

        


    
        /// <summary>
        /// Get the next certificate in this store after prevCertContext.  Null
		/// returns the first certificate in the store.  After the last certificate,
		/// the result is null.
        /// </summary>
        /// <param name="the_cert_context">Pointer to a certificate context</param>
		/// <returns>Pointer to a CERT_CONTEXT</returns>
        public unsafe _CERT_CONTEXT* EnumCertificatesInStore(_CERT_CONTEXT* the_cert_context)
        {
			_CERT_CONTEXT *tmp;
			Int32 err;

			// Passing null starts at the first certificate. CryptoAPI frees the context that is
			// passed in, so the caller must not use or free it afterwards.
			tmp = CryptoAPI.PICertEnumCertificatesInStore(cert_store_context, the_cert_context);
            if (tmp == null)
			{
                err = Marshal.GetLastWin32Error();
				// 0x80092004 is CRYPT_E_NOT_FOUND, the normal end of the enumeration, so it is
				// treated as the end and not as an error.
				if (err != unchecked ((int)0x80092004)) // -2146885628
					throw new ApplicationException("CryptoAPI Error", 
						new Exception(string.Format(
						"EnumCertificatesInStore result error {0}", err)));
			}
            return tmp;
        } //endof GetCertificate


        


		/// <summary>
		/// Open a certificate store.
		/// </summary>
		/// <param name="the_store_type">Int32 pointer or predefined type.</param>
		/// <param name="the_encoding">Encoding type.</param>
		/// <param name="the_crypto_provider">Crytpo provider to use, Use null to initialize with the default.</param>
		/// <param name="the_flags">Flags for cert store</param>
		/// <param name="the_container">Storename, i.e MY, CA, ROOT</param>
        public unsafe void OpenStore(sbyte* the_store_type, Int32 the_encoding,
			IntPtr the_crypto_provider, UInt32 the_flags, String the_container)
        {
            void *tmp;

            // The store is replaced without closing the one opened before, so call CloseStore
            // first if a store is already open.
            tmp = CryptoAPI.PICertOpenStore(the_store_type, (UInt32)the_encoding,
				the_crypto_provider, the_flags, the_container);
            cert_store_context = tmp;
            if (cert_store_context == null)
			{
                Int32 err = Marshal.GetLastWin32Error();
				throw new ApplicationException("CryptoAPI Error", 
					new Exception(string.Format(
						"CertOpenStore result error {0:x}", err.ToString()))); 
			} // end of if the_store null
        } //end of OpenStore



		/// <summary>
		/// Open a certificate store with the IntPtr
		/// </summary>
		/// <param name="the_store_type">Int32 pointer or predefined type.</param>
		/// <param name="the_encoding">Encoding type.</param>
		/// <param name="the_crypto_provider">Crytpo provider to use, Use null to initialize with the default.</param>
		/// <param name="the_flags">Flags for cert store</param>
		/// <param name="the_container">Storename, i.e MY, CA, ROOT</param>
        public unsafe void OpenStore(IntPtr the_store_type, Int32 the_encoding,
			IntPtr the_crypto_provider, UInt32 the_flags, String the_container)
        {
            void *tmp;

			// Old state is cleared first, so after a failed open this helper holds no store and no
			// collection.
			cert_store_context = null;
			cert_collection = null;

			tmp = CryptoAPI.PICertOpenStore(the_store_type, (UInt32)the_encoding,
				the_crypto_provider, the_flags, the_container);
            cert_store_context = tmp;
            if (tmp == null)
			{
                Int32 err = Marshal.GetLastWin32Error();
				throw new ApplicationException("CryptoAPI Error", 
					new Exception(string.Format(
						"CertOpenStore result error {0:x}", err.ToString()))); 
			} // end of if the_store null
        } //end of OpenStore




        
		/// <summary>
		/// Opens a system store
		/// </summary>
		/// <param name="the_encoding">Encoding type</param>
		/// <param name="the_flags">Flags used to open the store</param>
		/// <param name="the_container">Storename, i.e. MY, CA, ROOT</param>
        public unsafe void OpenSystemStore(Int32 the_encoding, StoreOpenFlags the_flags,
			String the_container)
        {
            IntPtr provider = new IntPtr(0);
            // Store provider 10 is CERT_STORE_PROV_SYSTEM_W, which opens a named system store such
            // as MY at the location chosen by the_flags.
            IntPtr sys_store = new IntPtr(10);

            OpenStore(sys_store, the_encoding, provider, (UInt32)the_flags, the_container);
        } // end of OpenSystemStore



        /// <summary>
        /// Returns the certificates in this store as an X509Collection.
        /// </summary>
        /// <returns>X509CertificateCollection of X509Certificates</returns>
		public unsafe X509CertificateCollection ReturnCertificatesInStore()
		{
			_CERT_CONTEXT *the_context;
            IntPtr new_ptr;
			X509Certificate the_cert;

			cert_collection = new X509CertificateCollection();
			// Starts the walk with a null context, which gives the first certificate in the store.
			the_context = EnumCertificatesInStore((_CERT_CONTEXT *) 0);
			while (the_context != null)
			{
                new_ptr = new IntPtr(the_context);
				// X509Certificate duplicates the context, so the collection stays usable after the
				// next enumeration call frees the current context.
				the_cert = new X509Certificate(new_ptr);
				cert_collection.Insert(cert_collection.Count, the_cert);
				// The current context is passed back in, and the enumeration frees it as it moves
				// on to the next one.
				the_context = EnumCertificatesInStore(the_context);
			} // end of the_context not null
            // Once the loop ends, the_context is null, so this frees nothing.
            CryptoAPI.PICertFreeCertificateContext(the_context);
			return cert_collection;
		} //endof ReturnCertificatesInStore

        #region IDisposable Members
		/// <summary>
		/// Class Disposal method
		/// </summary>
		/// <param name="disposing">Dispose is being called explicitly</param>
		protected virtual void Dispose([MarshalAs (UnmanagedType.U1)] bool disposing)
		{
			// Only an explicit Dispose closes the store; the finalizer path leaves the handle
			// alone.
			if (disposing)
			{
				InternalClose();
			}
		}
        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // Dispose of the object's unmanaged resources, operating
            // as if explicitly called.
            Dispose (true);

            // Prevent this object from being promoted to a later GC
            GC.SuppressFinalize (this);
        }
        #endregion

    } // end of CertHelper class
    #endregion
} //end of namespace EVDEVAN.Core.Security.Crypto
