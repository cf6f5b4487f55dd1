using System;
using System.Runtime.InteropServices;
using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public abstract partial class SSPICredential
	{
		[Flags]
		public enum CredentialFlagType : int
		{
			NONE = 0
		}

		/// <summary>
		/// A credential of the named SSPI package (e.g. "Negotiate", "Microsoft Unified Security
		/// Protocol Provider"); the handle is acquired later by AcquireCredentials.
		/// </summary>
		protected unsafe SSPICredential(string packageName, long steeringNumber, bool isClient, ISecureEngineCredentialValidationExceptions validationByPasses)
		{
			sspic_package_name = (char*)Marshal.StringToHGlobalUni(packageName);
			sspic_steering_number = steeringNumber;
			sspic_is_client = isClient;
			sspic_validation_bypasses = validationByPasses;
			sspic_actual = (SSPIBase*)Native.MemAlloc((uint)sizeof(SSPIBase));
			cred_handle = (_SecHandle*)Native.MemAlloc((uint)sizeof(_SecHandle));
			cred_handle->dwLower = -1;
			cred_handle->dwUpper = -1;
			cred_time = (_LARGE_INTEGER*)Native.MemAlloc((uint)sizeof(_LARGE_INTEGER));
		}

		~SSPICredential()
		{
			Dispose(false);
		}

		/// <summary>
		/// Acquires the credential handle for principal (null: the caller's own) with the package's
		/// authentication data; throws SSPIException with the SSPI status when it fails.
		/// </summary>
		protected unsafe void AcquireCredentials(char* principal, CredentialUseFlagType fCredentialUse, CredentialFlagType flags, void* authData)
		{
			int status = Secur32.AcquireCredentialsHandleW(principal, sspic_package_name, (uint)fCredentialUse | (uint)flags, null,
				authData, null, null, cred_handle, cred_time);
			sspic_actual->status = status;
			sspic_actual->credential_handle = cred_handle;
			if (status != Secur32.SEC_E_OK)
			{
				cred_handle->dwLower = -1;
				cred_handle->dwUpper = -1;
				throw new SSPIException("AcquireCredentialsHandle failed", status);
			}
			LogTrace.Verbose(this, "Acquired credentials - Steering number: {0}", sspic_steering_number);
		}

		/// <summary>
		/// Frees the credential handle and the native memory this credential holds.
		/// </summary>
		private unsafe void InternalClear()
		{
			FreeCredentials();
			Native.MemFree(cred_time);
			cred_time = null;
			Native.MemFree(sspic_actual);
			sspic_actual = null;
			if (sspic_package_name != null)
				Marshal.FreeHGlobal((IntPtr)sspic_package_name);
			sspic_package_name = null;
		}
	}
}
