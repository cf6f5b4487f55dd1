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
		/// Both native blocks are deleted with Module1.delete in OnFinalize and set to null
		/// afterwards, so a second pass skips them.
		/// </summary>
		private unsafe _CERT_CONTEXT **cred_cert_context;
		private unsafe _SCHANNEL_CRED *cred_data;

		private void OnDispose()
		{
			LogTrace.Info(this);
			// Unlike the Negotiate credential, this never sets disposed itself, so it depends on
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
				Module1.delete(cert_contextPointer);
				cred_cert_context = null;
			}
			schannelCredPointer = cred_data;
			if (schannelCredPointer != null)
			{
				Module1.delete(schannelCredPointer);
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
