/*
 * Client-side Negotiate engine: both constructors pass isClient as true and keep the target name
 * for TargetName. One takes the handle from an SSPICredentialNegotiate and the other takes a raw
 * handle. If the constructor body fails, the finally disposes the parent layers before the
 * exception leaves. Disposal runs this class's flag-guarded logging stage and then chains to
 * SSPIEngineNegotiateBase and SSPIEngineBase.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Reflection;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public class SSPIEngineNegotiateClient : SSPIEngineNegotiateBase
	{
		protected static EvdevanLogger  log_trace = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private string engine_target_name;

		private string ltuid_id_string;
		private bool sspiekc_disposed;

		/// <summary>
		/// the_channel.Credential is read while the base constructor is being called, so a null
		/// the_channel throws before any engine state exists.
		/// </summary>
		public unsafe SSPIEngineNegotiateClient(long the_steering_number, SSPICredentialNegotiate the_channel, string the_target_name, ISecureSecurityType accepted, ISecureSecurityType required)
		   : base(the_steering_number, the_channel.Credential, true, accepted, required)
		{
			// Set only after every step succeeds. If any step throws, the finally calls
			// base.Dispose(true), which releases the parent layers and skips this class's own
			// OnDispose.
			bool initialized = false;
			try
			{
				this.ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
				this.engine_target_name = the_target_name;
				this.LogTrace.Verbose(this, "Exiting");
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}

		public unsafe SSPIEngineNegotiateClient(long the_steering_number, _SecHandle* cred_handle, string the_target_name, ISecureSecurityType accepted, ISecureSecurityType required)
		   : base(the_steering_number, cred_handle, true, accepted, required)
		{
			bool initialized = false;
			try
			{
				this.ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
				this.engine_target_name = the_target_name;
				this.LogTrace.Verbose(this, "Exiting");
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}

		private void OnFinalize()
		{
			LogTrace.Verbose(this, "SSPIEngineNegotiateClient Finalizer entered");
			LogTrace.Verbose(this, "SSPIEngineNegotiateClient Finalizer exiting");
		}

		private void OnDispose()
		{
			LogTrace.Verbose(this, "SSPIEngineNegotiateClient Destructor entered - Disposed: {0}", sspiekc_disposed);
			if (!sspiekc_disposed)
			{
				GC.SuppressFinalize(this);
				OnFinalize();
				sspiekc_disposed = true;
			}
			LogTrace.Verbose(this, "SSPIEngineNegotiateClient Destructor exiting");
		}

		protected override EvdevanLogger LogTrace
		{
			get
			{
				return log_trace;
			}
		}

		protected override string TargetName
		{
			get
			{
				return engine_target_name;
			}
		}

		protected override string UniqueId
		{
			get
			{
				return ltuid_id_string;
			}
		}

		/// <summary>
		/// Explicit disposal logs once under sspiekc_disposed, and the parent stage runs in a
		/// finally either way.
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
	}
}
