/*
 * Server-side Negotiate engine: both constructors pass isClient as false and build a unique id,
 * disposing the parent layers if that fails. Reading TargetName throws. Disposal passes through
 * this class's flag-guarded stage before the parent stages run.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Reflection;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public class SSPIEngineNegotiateServer : SSPIEngineNegotiateBase
	{
		protected static EvdevanLogger  log_trace = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private string ltuid_id_string;
		private bool sspieks_disposed;

		public unsafe SSPIEngineNegotiateServer(long the_steering_number, SSPICredentialNegotiate the_channel, string the_target_name, ISecureSecurityType accepted, ISecureSecurityType required)
		   : base(the_steering_number, the_channel.Credential, false, accepted, required)
		{
			bool initialized = false;
			try
			{
				ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
				LogTrace.Verbose(this, "Exiting");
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

		public unsafe SSPIEngineNegotiateServer(long the_steering_number, _SecHandle* cred_handle, string the_target_name, ISecureSecurityType accepted, ISecureSecurityType required)
		   : base(the_steering_number, cred_handle, false, accepted, required)
		{
			bool initialized = false;
			try
			{
				ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
				LogTrace.Verbose(this, "Exiting");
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
			LogTrace.Verbose(this, "Entered");
		}

		/// <summary>
		/// The flag is set before this.Dispose(), so the re-entrant call through Dispose(true)
		/// skips this block instead of recursing. The parent Dispose then runs both inside that
		/// call and in the outer finally.
		/// </summary>
		private void OnDispose()
		{
			LogTrace.Info(this, "Disposed: {0}", sspieks_disposed);
			if (!sspieks_disposed)
			{
				OnFinalize();
				sspieks_disposed = true;
				this.Dispose();
			}
			LogTrace.Verbose(this, "Exiting");
		}

		protected override EvdevanLogger LogTrace
		{
			get
			{
				return log_trace;
			}
		}

		/// <summary>
		/// Any path that reads TargetName on a server engine gets the exception from
		/// ShouldNotBeCalled instead of a name.
		/// </summary>
		protected override string TargetName
		{
			get
			{
				throw ShouldNotBeCalled.GeneratedException;
			}
		}

		protected override string UniqueId
		{
			get
			{
				return ltuid_id_string;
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
