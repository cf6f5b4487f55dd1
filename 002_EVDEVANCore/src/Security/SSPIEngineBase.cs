/*
 * Holds the shared state of a security engine built over a native SSPI wrapper block: the block
 * pointer, a credential handle, the allowed, required and actual security settings,
 * certificate-validation settings and four event delegates. Derived engines implement the abstract
 * encode, decode and negotiate methods. They also use the protected properties, which either call
 * SSPIWrapperCalls on the block or read fields straight from it at fixed byte offsets. Events are
 * raised through the raise_ methods. Dispose() calls the virtual Dispose(bool), where explicit
 * disposal runs OnFinalize once under the sspieb_disposed guard and finalization calls it
 * directly.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Reflection;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Queue;
using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public abstract partial class SSPIEngineBase : ISecureEngine, IDisposable
	{
		/// <summary>
		/// Native wrapper block, cast to SSPIWrapper* for SSPIWrapperCalls. Every offset-based
		/// property below reads it raw, so their offsets must match its native layout.
		/// </summary>
		private unsafe SSPIBase *sspieb_actual;

		private string ltuid_id_string;

		/// <summary>
		/// Static, so there is one logger per type. Derived classes declare their own and override
		/// LogTrace to return it.
		/// </summary>
		private static EvdevanLogger  log_trace = LoggerManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Comes from credential.Credential in the first constructor or is passed directly in the
		/// second; it is exposed only through CredentialHandlePtr.
		/// </summary>
		private unsafe _SecHandle *sspieb_engine_cred_handle_ptr;

		private SSPICredential sspieb_credential;

		private ISecureEngineState sspieb_engine_state;
		private ISecureSecurityType sspieb_engine_actual_security;
		private ISecureSecurityType sspieb_engine_allowed_security;
		private ISecureSecurityType sspieb_engine_required_security;

		private uint sspieb_engine_established_channel_attributes;
		private int sspieb_engine_function_status;
		private ulong sspieb_engine_steering_number;

		/// <summary>
		/// The bypass set is fixed at construction, and the handle-only constructor leaves it at
		/// its default. The exceptions set starts at None and changes only through the protected
		/// setter of CertificateValidationExceptions.
		/// </summary>
		private ISecureEngineCredentialValidationExceptions sspieb_certificate_validation_bypass;
		private ISecureEngineCredentialValidationExceptions sspieb_certificate_validation_exceptions;

		private bool sspieb_is_client;
		private bool sspieb_disposed;

		protected byte[] sspieb_residual_data_buffer;

		/// <summary>
		/// Backing fields for the four events. The add and remove accessors combine or remove
		/// handlers under MethodImplOptions.Synchronized, which locks on the instance.
		/// </summary>
		private ChannelSetupStep_delegate sspieb_channel_setup_step;
		private EngineStateChange_delegate sspieb_engine_state_change;
		private TextDecrypted_delegate sspieb_text_decrypted;
		private TextEncrypted_delegate sspieb_text_encrypted;

		/// <summary>
		/// Initialize engine to support secure negotiation and encrypt/decrypt functionality
		/// </summary>
		/// <param name="steering_number">A 64 bit unique identifier for the engine</param>
		/// <param name="isClient">This engine is setup to process client messages</param>
		/// <param name="allowed">Security features may be used by the engine</param>
		/// <param name="required">Security features required by the engine</param>
		/// <param name="credentialValidationByPasses">Certificate checks less secure then standard but allowed by engine</param>
		protected unsafe SSPIEngineBase (SSPIBase * sspi_base, long steering_number, SSPICredential credential, bool isClient, ISecureSecurityType allowed, ISecureSecurityType required, ISecureEngineCredentialValidationExceptions credentialValidationByPasses)
		{
			// LogTrace is virtual, so trace lines written here already go to the most-derived
			// class's logger, even though that class's constructor has not run yet.
			ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
			LogTrace.Trace(this, "SSPIEngineBase Entered");
			// Checked only in debug builds; a release build accepts zero.
			Debug.Assert(steering_number != 0);

			sspieb_actual = sspi_base;

			// Stored as ulong and cast back in SteeringNumber. The bit pattern round-trips, so -1
			// comes back as -1.
			sspieb_engine_steering_number = (ulong ) steering_number;
			sspieb_credential = credential;

			sspieb_engine_cred_handle_ptr = credential.Credential;

			sspieb_is_client = isClient;

			sspieb_engine_allowed_security = allowed;
			sspieb_engine_required_security = required;

			sspieb_engine_actual_security = ISecureSecurityType.None;

			sspieb_residual_data_buffer = null;

			sspieb_certificate_validation_bypass = credentialValidationByPasses;
			sspieb_certificate_validation_exceptions = ISecureEngineCredentialValidationExceptions.None;

			LogTrace.Trace(this, "SSPIEngineBase Exiting");
		}

		/// <summary>
		/// Variant for an existing credential handle with no SSPICredential object:
		/// ChannelCredentials stays null and ValidationByPasses keeps its default.
		/// </summary>
		protected unsafe SSPIEngineBase (SSPIBase * sspi_base, long steering_number, _SecHandle* cred_handle_ptr, bool isClient, ISecureSecurityType allowed, ISecureSecurityType required)
		{
			ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
			LogTrace.Trace(this, "SSPIEngineBase Entered");
			Debug.Assert(steering_number != 0);

			sspieb_actual = sspi_base;

			sspieb_engine_steering_number = (ulong ) steering_number;

			sspieb_engine_cred_handle_ptr = cred_handle_ptr;

			sspieb_is_client = isClient;

			sspieb_engine_allowed_security = allowed;
			sspieb_engine_required_security = required;

			sspieb_engine_actual_security = ISecureSecurityType.None;

			sspieb_residual_data_buffer = null;
			
			sspieb_certificate_validation_exceptions = ISecureEngineCredentialValidationExceptions.None;

			LogTrace.Trace(this, "SSPIEngineBase Exiting");
		}

		public virtual  void CloseChannel ()
		{
			TraceEngineContextHandle ("Closing Channel");
		}

		public abstract void DecodeData (QSBDeque the_input_queue);
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool DecodeData ([In] QSBuffer the_input_buffer);
		public abstract void EncodeData(QSBDeque the_input_queue);
		public abstract void EncodeData([In] QSBuffer the_input_buffer);
		public abstract byte[] NegotiateChannel(QSBuffer peer_data);

		/// <summary>
		/// Explicit disposal goes through the guarded OnDispose, while the finalizer path calls
		/// OnFinalize directly with no guard.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				OnDispose();
			}
			else
			{
				OnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void OnDispose()
		{
			LogTrace.Verbose(this, "SSPIEngineBase Destructor entered - Disposed: {0}", sspieb_disposed);
			if (!sspieb_disposed)
			{
				GC.SuppressFinalize(this);
				OnFinalize();
				sspieb_disposed = true;
			}
			LogTrace.Verbose(this, "SSPIEngineBase Destructor exiting");
		}

		/// <summary>
		/// The handle is marked invalid in a finally, so it reads as -1/-1 even if the native
		/// delete throws. A null pointer skips both steps.
		/// </summary>
		protected unsafe void DeleteSecurityContext(_SecHandle* phContext)
		{
			if (phContext != null)
			{
				try
				{
					SSPIWrapperCalls.DeleteSecurityContext((SSPIWrapper*)sspieb_actual, phContext);
				}
				finally
				{
					*(int*)((byte*)phContext + 4) = -1;
					*(int*)phContext = -1;
				}
			}
		}

		/// <summary>
		/// Appends the engine state, client flag and unique id to the text. For example, "Closing"
		/// on a client engine in state EngineClosing becomes "Closing(&lt;id&gt;) State/Client:
		/// EngineClosing/True  ", because {2} comes first in the format.
		/// </summary>
		protected string ToString(string text)
		{
			StringBuilder decorated_text = new StringBuilder(text, 200);
			decorated_text.AppendFormat("({2}) State/Client: {0}/{1}  ", EngineState, IsClient, UniqueId);
			return decorated_text.ToString();
		}

		/// <summary>
		/// The delegate is copied to a local first, so a handler removed on another thread between
		/// the null check and the call cannot cause a NullReferenceException. The other raise_
		/// methods follow the same pattern.
		/// </summary>
		[SpecialName]
		protected virtual void raise_ChannelSetupStep([In] byte[] data_for_peer)
		{
			ChannelSetupStep_delegate eventDelegate = sspieb_channel_setup_step;
			if (eventDelegate != null)
			{
				eventDelegate(data_for_peer);
			}
		}

		public virtual event ChannelSetupStep_delegate ChannelSetupStep
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.sspieb_channel_setup_step = (ChannelSetupStep_delegate) Delegate.Combine(this.sspieb_channel_setup_step, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.sspieb_channel_setup_step = (ChannelSetupStep_delegate) Delegate.Remove(this.sspieb_channel_setup_step, value);
			}
		}

		public virtual event EngineStateChange_delegate EngineStateChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.sspieb_engine_state_change = (EngineStateChange_delegate) Delegate.Combine(this.sspieb_engine_state_change, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.sspieb_engine_state_change = (EngineStateChange_delegate) Delegate.Remove(this.sspieb_engine_state_change, value);
			}
		}

		[SpecialName]
		protected virtual void raise_TextDecrypted([In] byte[] decrypted_text, object status)
		{
			TextDecrypted_delegate eventDelegate = sspieb_text_decrypted;
			if (eventDelegate != null)
			{
				eventDelegate(decrypted_text, status);
			}
		}

		public virtual event TextDecrypted_delegate TextDecrypted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.sspieb_text_decrypted = (TextDecrypted_delegate) Delegate.Combine(this.sspieb_text_decrypted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.sspieb_text_decrypted = (TextDecrypted_delegate) Delegate.Remove(this.sspieb_text_decrypted, value);
			}
		}

		[SpecialName]
		protected virtual void raise_TextEncrypted([In] byte[] encrypted_text)
		{
			TextEncrypted_delegate eventDelegate = sspieb_text_encrypted;
			if (eventDelegate != null)
			{
				eventDelegate(encrypted_text);
			}
		}

		public virtual event TextEncrypted_delegate TextEncrypted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.sspieb_text_encrypted = (TextEncrypted_delegate) Delegate.Combine(this.sspieb_text_encrypted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.sspieb_text_encrypted = (TextEncrypted_delegate) Delegate.Remove(this.sspieb_text_encrypted, value);
			}
		}

		/// <summary>
		/// Only records EngineClosing; the Negotiate override calls it and adds nothing.
		/// </summary>
		protected virtual void SSPIEngineInitiateShutdown()
		{
			sspieb_engine_state = ISecureEngineState.EngineClosing;
		}

		/// <summary>
		/// Derived engines add their own request bits to the value passed in and return the
		/// combined mask.
		/// </summary>
		protected abstract uint SSPIEngineAddSecurityContextBits([In] uint requested_security_context_bits);

		public virtual ISecureSecurityType ActualSecurity
		{
			get
			{
				return sspieb_engine_actual_security;
			}
			set
			{
				sspieb_engine_actual_security = value;
			}
		}

		public virtual ISecureSecurityType AllowedSecurity
		{
			get
			{
				return sspieb_engine_allowed_security;
			}
		}

		/// <summary>
		/// This size and the other sizes and counts are read through SSPIWrapperCalls on every
		/// access, not cached here.
		/// </summary>
		public virtual unsafe uint BlockSize
		{
			get
			{
				return SSPIWrapperCalls.BlockSize ((SSPIWrapper*) sspieb_actual);
			}
		}

		public virtual ISecureEngineCredentialValidationExceptions CertificateValidationExceptions
		{
			get
			{
				return sspieb_certificate_validation_exceptions;
			}
			protected set
			{
				sspieb_certificate_validation_exceptions = value;
			}
		}

		public virtual ISecureEngineState EngineState
		{
			get
			{
				return sspieb_engine_state;
			}
		}

		public virtual uint EstablishedChannelAttributes
		{
			get
			{
				return sspieb_engine_established_channel_attributes;
			}
		}

		public virtual bool IsClient
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return sspieb_is_client;
			}
		}

		public virtual ISecureSecurityType RequiredSecurity
		{
			get
			{
				return sspieb_engine_required_security;
			}
		}

		public virtual long SteeringNumber
		{
			get
			{
				return (long) sspieb_engine_steering_number;
			}
		}

		/// <summary>
		/// Derived engines can set this, and every offset-based property reads whichever block is
		/// set at the time of the call.
		/// </summary>
		protected virtual unsafe SSPIBase* Actual
		{
			get
			{
				return sspieb_actual;
			}
			set
			{
				sspieb_actual = value;
			}
		}

		protected SSPICredential ChannelCredentials
		{
			get
			{
				return sspieb_credential;
			}
		}

		protected unsafe _SecHandle* CredentialHandlePtr
		{
			get
			{
				return sspieb_engine_cred_handle_ptr;
			}
		}

		/// <summary>
		/// Dereferences a pointer stored at byte offset 16 of the block, so the result changes
		/// whenever that slot is updated.
		/// </summary>
		protected unsafe _SecHandle* CurrentContextPtr
		{
			get
			{
				return *(_SecHandle**) ((byte*) sspieb_actual + 16);
			}
		}

		/// <summary>
		/// The pointer at byte offset 68 and the length at offset 84 describe the decrypted output.
		/// Both are read raw, so a layout change in the native block breaks them without any error.
		/// </summary>
		protected virtual unsafe byte* DecryptedMessage
		{
			get
			{
				return *(byte**) ((byte*) sspieb_actual + 68);
			}
		}

		protected virtual unsafe uint DecryptedMessageSize
		{
			get
			{
				return (uint) *(int*) ((byte*) sspieb_actual + 84);
			}
		}

		/// <summary>
		/// Flag bytes at offset 105 here and 104 in ResetPeerDataBuffer count as true when
		/// non-zero.
		/// </summary>
		protected virtual unsafe bool DecryptTokenBufferStatus
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return *((byte*) sspieb_actual + 105) != 0;
			}
		}

		/// <summary>
		/// Encrypted output pointer at offset 92, with its size at offset 96.
		/// </summary>
		protected virtual unsafe byte* EncryptedMessage
		{
			get
			{
				return *(byte**) ((byte*) sspieb_actual + 92);
			}
		}

		protected virtual unsafe uint EncryptedMessageSize
		{
			get
			{
				return (uint) *(int*) ((byte*) sspieb_actual + 96);
			}
		}

		protected virtual unsafe uint HeaderSize
		{
			get
			{
				return SSPIWrapperCalls.HeaderSize ((SSPIWrapper*) sspieb_actual);
			}
		}

		/// <summary>
		/// Each derived class overrides this to return its own static logger.
		/// </summary>
		protected virtual EvdevanLogger  LogTrace
		{
			get
			{
				return log_trace;
			}
		}

		protected virtual unsafe uint RequiredBufferCount
		{
			get
			{
				return SSPIWrapperCalls.BufferCount ((SSPIWrapper*) sspieb_actual);
			}
		}

		protected virtual unsafe bool ResetPeerDataBuffer
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return *((byte*) sspieb_actual + 104) != 0;
			}
		}

		protected virtual int StatusSSPIEngineFunction
		{
			get
			{
				return sspieb_engine_function_status;
			}
		}

		/// <summary>
		/// Int at offset 20; SSPIEngineNegotiateBase.EncryptMessage writes zero into this same
		/// slot.
		/// </summary>
		protected virtual unsafe int StatusSSPIFunction
		{
			get
			{
				return *(int*) ((byte*) sspieb_actual + 20);
			}
		}

		protected virtual unsafe uint TrailerSize
		{
			get
			{
				return SSPIWrapperCalls.TrailerSize ((SSPIWrapper*) sspieb_actual);
			}
		}

		/// <summary>
		/// Overridden by derived classes that keep their own id string; the base value is built in
		/// the base constructors.
		/// </summary>
		protected virtual string UniqueId
		{
			get
			{
				return ltuid_id_string;
			}
		}

		public ISecureEngineCredentialValidationExceptions ValidationByPasses
		{
			get
			{
				return sspieb_certificate_validation_bypass;
			}
		}
	}
}
