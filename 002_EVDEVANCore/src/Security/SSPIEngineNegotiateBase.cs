/*
 * Adds the Negotiate-specific layer between the generic engine and the client and server engines.
 * It turns RequiredSecurity flags into context request bits and forwards attribute queries and
 * decryption to SSPIWrapperCalls on the current native block. It also adds its own logging
 * disposal stage, guarded by sspienb_disposed, which runs before the SSPIEngineBase stage.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Reflection;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public abstract partial class SSPIEngineNegotiateBase : SSPIEngineBase, IDisposable
	{
		protected static EvdevanLogger  log_trace = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private string ltuid_id_string;
		private bool engine_is_client;

		bool sspienb_disposed;

		protected abstract string TargetName
		{
			get;
		}

		private void OnFinalize()
		{
			LogTrace.Verbose(this, "SSPIEngineNegotiateBase Finalizer entered");
			LogTrace.Verbose(this, "SSPIEngineNegotiateBase Finalizer exiting");
		}

		private void OnDispose()
		{
			LogTrace.Verbose(this, "SSPIEngineNegotiateBase Destructor entered - Disposed: {0}", sspienb_disposed);
			if (!sspienb_disposed)
			{
				GC.SuppressFinalize(this);
				OnFinalize();
				sspienb_disposed = true;
			}
			LogTrace.Verbose(this, "SSPIEngineNegotiateBase Destructor Exiting");
		}

		/// <summary>
		/// Only RequiredSecurity is consulted. With input 0 and both EnycryptNegotiate and CRC
		/// required, the result is 0 | 2 | 16 = 18; with neither flag set, the input comes back
		/// unchanged.
		/// </summary>
		protected override uint SSPIEngineAddSecurityContextBits([In] uint requested_security_context_bits)
		{
			if ((RequiredSecurity & ISecureSecurityType.EnycryptNegotiate) != 0)
			{
				requested_security_context_bits |= 2u;
			}
			if ((RequiredSecurity & ISecureSecurityType.CRC) != 0)
			{
				requested_security_context_bits |= 16u;

			}
			return requested_security_context_bits;
		}

		protected override void SSPIEngineInitiateShutdown()
		{
			base.SSPIEngineInitiateShutdown();
		}

		protected unsafe void SSPIEngineQueryContextAttributes (uint ulAttribute, void *pBUffer)
		{
			SSPIWrapperCalls.QueryContextAttributes ((SSPIWrapper*) Actual, ulAttribute, pBUffer);
		}

		/// <summary>
		/// Passes zero for both trailing wrapper arguments.
		/// </summary>
		public virtual unsafe void DecryptMessage(_SecBufferDesc *pMessage)
		{
			SSPIWrapperCalls.DecryptMessage ((SSPIWrapper*) Actual, pMessage, 0u, 0);
		}

		/// <summary>
		/// Only zeroes the int at offset 20 of the block, which is the slot StatusSSPIFunction
		/// reads.
		/// </summary>
		public unsafe void EncryptMessage(_SecBufferDesc *pMessage)
		{
			*(int*) ((byte*) Actual + 20) = 0;
		}

		/// <summary>
		/// The base Dispose runs in a finally, so the SSPIEngineBase stage still runs if this
		/// class's logging stage throws.
		/// </summary>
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

		protected override EvdevanLogger  LogTrace
		{
			get
			{
				return log_trace;
			}
		}

		protected override string UniqueId
		{
			get
			{
				return ltuid_id_string;
			}
		}
	}
}
