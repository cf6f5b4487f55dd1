using System;
using System.Runtime.InteropServices;
using System.Reflection;

using EVDEVAN.Core.Log4Net;

namespace EVDEVAN.Core.Security
{


	/// <summary>
	/// Base class for all SSPI Credentials.  Contains a handle to an actual AcquireCredentials object.
	/// Contains basic methods for free'ing memory and accessing the credentials and the time.
	/// </summary>
	public abstract partial class SSPICredential : IDisposable
	{
        /// <summary>
        /// The use flags to acquire a handle to these credentials.
        /// </summary>
        public enum CredentialUseFlagType:int
        {
            /// <summary>
            /// Use these credentials for inbound sessions.
            /// </summary>
            CUFT_Inbound = 0x1,

            /// <summary>
            /// Use these credentials for outbound sessions.
            /// </summary>
            CUFT_Outbound = 0x2,

            /// <summary>
            /// Use these credentials for both inbound and outbound sessions.
            /// </summary>
            CUFT_Both = (CUFT_Inbound | CUFT_Outbound),

            /// <summary>
            /// Use Default Credentials
            /// </summary>
            CUFT_Default = 0x4,

            /// <summary>
            /// Reserved.
            /// </summary>
            CUFT_Reserved = unchecked((int)0xf0000000),
        }; // end of CredentialUseFlags


        /// <summary>
        /// The actual _SecHandle to the credentials.
        /// </summary>
        unsafe protected _SecHandle *cred_handle;

        /// <summary>
        /// The amount of time the credentials will last for.
        /// </summary>
        unsafe protected _LARGE_INTEGER *cred_time;

		//sspi_actual, SSPI base object that gives the information that used SSPI to 
		//allocate the credentials and serves as a mechanism to create an SSPIWrapper object.

		unsafe private Unmanaged.SSPIBase* sspic_actual;

		// Name of the package used to create these credentials.

		unsafe private char* sspic_package_name;



		//Steering number of the SSPI package used to get access to the credentials.
		private Int64 sspic_steering_number;

		/// <summary>
		/// These are returned through ValidationByPasses and can be set only by derived classes.
		/// </summary>
		private ISecureEngineCredentialValidationExceptions sspic_validation_bypasses;
        
        private bool sspic_is_client;


		/// <summary>
		/// Used to manage some additional resources allocated when creating this credential object.
		/// </summary>
		unsafe public abstract void* CredData
		{
			get;
		}  // end of CredData



		// Implement IDisposable.
		protected bool disposed = false;



        /// <summary>
        /// This method performs all disposal and clean up on all managed resources.
        /// </summary>
        private void InternalDispose()
        {
            // Logs the flag before checking it, so a repeated dispose still leaves a trace line.
            LogTrace.Info(this, "Disposed: {0}", disposed);
            // The guard makes a second dispose a no-op, so credentials are freed only once.
            if (!this.disposed)
            {
                // Take yourself off of the finalization queue
                // to prevent finalization code from executing a second time.
                GC.SuppressFinalize(this);
                InternalClear();
                disposed = true;
            }
        } // end of Dispose
		
		/// <summary>
		/// Internal clean up method for private managed resources.
		/// </summary>
        protected unsafe void FreeCredentials()
		{
            _SecHandle* ch = this.cred_handle;

			// A null handle means there are no credentials or they were already freed, so nothing
			// is done.
			if (ch != null)
			{
                // A handle with either part set to -1 was never acquired, so CTXFreeCredentials is
                // skipped, but the memory that holds the handle is still freed below.
                if ((ch)->dwLower != -1) 
				{
                    if ((ch)->dwUpper != -1) 
					{
                        Unmanaged.Native.CTXFreeCredentials((Unmanaged.SSPIWrapper*)sspic_actual, ch);
					}
				}
				//Free the memory
				Unmanaged.Native.MemFree(this.cred_handle);
                // Nulling the pointer keeps later calls from freeing it again and makes Credential
                // return null.
                this.cred_handle = null;
                LogTrace.Verbose(this, "Free'd credentials");
			} //end of cred_handle null
        } //end of FreeCredentials



		/// <summary>
		/// Returns the handle to the AcquireCreditials object.
		/// </summary>
		unsafe public _SecHandle* ReturnCredential()
		{
			// Returns the same pointer as Credential; it becomes invalid once FreeCredentials has
			// run.
			return (this.cred_handle);
		} //end of ReturnCredential


		/// <summary>
		/// Gets the underlying cred handle found in this object.
		/// <returns>Pointer to the _SecHandle</returns>
		/// </summary>
		unsafe public _SecHandle* Credential 
		{
			get 
			{
					return (this.cred_handle);
			}
		} //end of Credentials property  - get.



		/// <summary>
		/// Indicates whether this credential has been obtained using client or server credentials.
		/// </summary>
		public bool IsClient
		{
            [return: MarshalAs(UnmanagedType.U1)]
			get 
			{
				return (this.sspic_is_client);
			} //endof get
		} //endof IsClient



		/// <summary>
		/// Validation bypass flags in use by this credential.
		/// </summary>
		public ISecureEngineCredentialValidationExceptions ValidationByPasses 
		{
			get 
			{
				return (this.sspic_validation_bypasses);
			} //endof get
			protected set 
			{
				this.sspic_validation_bypasses = value;
			} //endof set
		} //endof ValidationByPasses
        
        /// <summary>
        /// Logging instance
        /// </summary>
        protected static EvdevanLogger LogTrace = LoggerManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region IDisposable Members

        /// <summary>
        /// Dispose the allocated memory on a credential object.
        /// </summary>
        /// <param name="disposing">Is it explicit dispose?</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs (UnmanagedType.U1)] bool disposing)
		{
			// An explicit dispose goes through the guarded InternalDispose, while the finalizer
			// path calls InternalClear directly, without the disposed check.
			if (disposing)
			{
				this.InternalDispose();
			}
			else
			{
				InternalClear();
			}
		}

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            // Dispose of the object's unmanaged resources, operating
            // as if explicitly called.
            Dispose(true);

            // Prevent this object from being promoted to a later GC
            GC.SuppressFinalize(this);
        }
        #endregion


	} //end of SSPICredential


} //end of EVDEVAN.Core.Security
