using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public class SSPICredentialSChannel : SSPICredential, IDisposable
	{
		/// <summary>
		/// Both native blocks are deleted with SSPIWrapperCalls.delete in OnFinalize and set to null
		/// afterwards, so a second pass skips them.
		/// </summary>
		private unsafe _CERT_CONTEXT **cred_cert_context;
		private unsafe _SCHANNEL_CRED *cred_data;

		/// <summary>
		/// An SChannel (TLS) credential offering certificate (may be null for a client).
		/// </summary>
		public unsafe SSPICredentialSChannel(long steeringNumber, bool isClient, _CERT_CONTEXT* certificate, ISecureEngineCredentialValidationExceptions validationByPasses)
			: base("Microsoft Unified Security Protocol Provider", steeringNumber, isClient, validationByPasses)
		{
			cred_cert_context = (_CERT_CONTEXT**)Native.MemAlloc((uint)sizeof(_CERT_CONTEXT*));
			*cred_cert_context = certificate;
			cred_data = (_SCHANNEL_CRED*)Native.MemAlloc((uint)sizeof(_SCHANNEL_CRED));
			cred_data->dwVersion = 4; // SCHANNEL_CRED_VERSION
			cred_data->cCreds = certificate == null ? 0u : 1u;
			cred_data->paCred = cred_cert_context;
		}

		private void OnDispose()
		{
			LogTrace.Info(this);
			// Like the Negotiate credential, this never sets disposed itself, so it depends on
			// the base class for repeat-call protection.
			if (!disposed)
			{
				OnFinalize();
			}
		}

		private unsafe void OnFinalize()
		{
			LogTrace.Verbose(this);
			_SCHANNEL_CRED *schannelCredPointer;
			_CERT_CONTEXT **cert_contextPointer = cred_cert_context;
			if (cert_contextPointer != null)
			{
				SSPIWrapperCalls.delete(cert_contextPointer);
				cred_cert_context = null;
			}
			schannelCredPointer = cred_data;
			if (schannelCredPointer != null)
			{
				SSPIWrapperCalls.delete(schannelCredPointer);
				cred_data = null;
			}
		}

		public unsafe virtual void AcquireCredentials(SSPICredential.CredentialUseFlagType fCredentialUse)
		{
			// Passes no principal; SChannel takes its identity from the cred_data block.
			base.AcquireCredentials(null, fCredentialUse, SSPICredential.CredentialFlagType.NONE, cred_data);
		}

		public unsafe override void* CredData
		{
			get
			{
				return cred_data;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					OnDispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					OnFinalize();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
