/*
 * Runs an SSPI security context through its handshake and then protects traffic with it.
 * NegotiateChannel passes the peer's token to InitializeSecurityContextW on a client or
 * AcceptSecurityContext on a server, then returns the reply token. It marks the engine open once
 * the status reports completion. EncodeData and DecodeData then encrypt and decrypt through the
 * same context block. The handshake and decryption share sspieb_residual_data_buffer, which holds
 * a partly received message and is put in front of the next input.
 */
using System;
using System.Runtime.InteropServices;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	/// <summary>
	/// The context exchange (InitializeSecurityContext on a client, AcceptSecurityContext on a
	/// server) and the encoding and decoding of data once the context is open.
	/// </summary>
	public abstract partial class SSPIEngineNegotiateBase
	{
		private const uint ContextRequirements = 0x4 | 0x8 | 0x100; // REPLAY_DETECT | SEQUENCE_DETECT | ALLOCATE_MEMORY

		protected unsafe SSPIEngineNegotiateBase(long steering_number, _SecHandle* cred_handle_ptr, bool isClient, ISecureSecurityType allowed, ISecureSecurityType required)
			: base(NewContextBlock(cred_handle_ptr), steering_number, cred_handle_ptr, isClient, allowed, required)
		{
			ltuid_id_string = LTUniqueId.CreateLTUniqueId(this);
			engine_is_client = isClient;
		}

		/// <summary>
		/// Setting both halves of the context handle to -1 marks that no context has been created
		/// yet.
		/// </summary>
		private static unsafe SSPIBase* NewContextBlock(_SecHandle* cred_handle_ptr)
		{
			SSPIBase* block = (SSPIBase*)Native.MemAlloc((uint)sizeof(SSPIBase));
			block->credential_handle = cred_handle_ptr;
			block->context.dwLower = -1;
			block->context.dwUpper = -1;
			return block;
		}

		/// <summary>
		/// One step of the exchange: peer_data is the peer's last token (null for a client's
		/// first step); returns the token for the peer, if any, which is also raised as a
		/// ChannelSetupStep. The engine is open when the exchange completes; a token that has
		/// not all arrived is kept for the next call.
		/// </summary>
		public override unsafe byte[] NegotiateChannel(QSBuffer peer_data)
		{
			SSPIBase* block = Actual;
			byte[] token = null;
			_SecBuffer in_buffer = new _SecBuffer { buffer_type = Secur32.SECBUFFER_TOKEN };
			_SecBufferDesc in_desc = new _SecBufferDesc { cBuffers = 1, pBuffers = &in_buffer };
			_SecBuffer out_buffer = new _SecBuffer { buffer_type = Secur32.SECBUFFER_TOKEN };
			_SecBufferDesc out_desc = new _SecBufferDesc { cBuffers = 1, pBuffers = &out_buffer };
			// Kept bytes come first, so the token is rebuilt in arrival order. For example, 100
			// kept bytes and 60 new bytes give a 160-byte input.
			int left = sspieb_residual_data_buffer == null ? 0 : sspieb_residual_data_buffer.Length;
			byte[] peer_bytes = peer_data == null ? null : new byte[left + peer_data.DataLength];
			if (peer_bytes != null)
			{
				if (left > 0)
					Array.Copy(sspieb_residual_data_buffer, peer_bytes, left);
				Array.Copy(peer_data.Bytes, 0, peer_bytes, left, peer_data.DataLength);
			}
			sspieb_residual_data_buffer = null;
			// The first step passes a null context so SSPI creates one. Later steps pass the
			// existing handle to continue it.
			bool has_context = block->context_handle != null;
			uint requirements = SSPIEngineAddSecurityContextBits(ContextRequirements);
			uint attributes;
			int status;
			fixed (byte* peer = peer_bytes)
			{
				in_buffer.buffer_address = peer;
				in_buffer.buffer_length = (uint)(peer_bytes == null ? 0 : peer_bytes.Length);
				// A null input descriptor tells SSPI there is no peer token, as on a client's
				// first step.
				_SecBufferDesc* input = peer_bytes == null ? null : &in_desc;
				if (engine_is_client)
				{
					// The target name is marshalled to native UTF-16. It is freed in finally even
					// when the call throws.
					IntPtr target = Marshal.StringToHGlobalUni(TargetName);
					try
					{
						status = Secur32.InitializeSecurityContextW(CredentialHandlePtr, has_context ? block->context_handle : null, (char*)target,
							requirements, 0, Secur32.SECURITY_NATIVE_DREP, input, 0, &block->context, &out_desc, &attributes, &block->expiry);
					}
					finally
					{
						Marshal.FreeHGlobal(target);
					}
				}
				else
				{
					status = Secur32.AcceptSecurityContext(CredentialHandlePtr, has_context ? block->context_handle : null, input,
						requirements, Secur32.SECURITY_NATIVE_DREP, &block->context, &out_desc, &attributes, &block->expiry);
				}
			}
			block->status = status;
			// The whole combined input is kept, and context_handle is left untouched, so the next
			// call resumes exactly where this one stopped.
			if (status == Secur32.SEC_E_INCOMPLETE_MESSAGE)
			{
				// The peer's token has not all arrived: it waits for the rest.
				sspieb_residual_data_buffer = peer_bytes;
				return null;
			}
			// From here on the handle points at the block's own context, which the next step
			// passes back to SSPI.
			block->context_handle = &block->context;
			block->context_attributes = attributes;
			// These two statuses require CompleteAuthToken on the output token before it is sent.
			if (status == Secur32.SEC_I_COMPLETE_NEEDED || status == Secur32.SEC_I_COMPLETE_AND_CONTINUE)
				Secur32.CompleteAuthToken(block->context_handle, &out_desc);
			// SSPI allocated the output token because the allocate-memory bit was requested. It is
			// copied to a managed array and the native buffer is released.
			if (out_buffer.buffer_address != null)
			{
				token = new byte[out_buffer.buffer_length];
				Marshal.Copy((IntPtr)out_buffer.buffer_address, token, 0, token.Length);
				Secur32.FreeContextBuffer(out_buffer.buffer_address);
			}
			TraceEngineContextHandle("Negotiate step");
			// OK or COMPLETE_NEEDED ends the exchange. The two continue statuses need another
			// round trip. Any other status throws before a token is raised.
			if (status == Secur32.SEC_E_OK || status == Secur32.SEC_I_COMPLETE_NEEDED)
			{
				ActualSecurity = RequiredSecurity;
				SetEngineState(ISecureEngineState.EngineOpen, status);
			}
			else if (status == Secur32.SEC_I_CONTINUE_NEEDED || status == Secur32.SEC_I_COMPLETE_AND_CONTINUE)
			{
				SetEngineState(ISecureEngineState.EngineNegotiating, status);
			}
			else
			{
				throw new SSPIException(engine_is_client ? "InitializeSecurityContext failed" : "AcceptSecurityContext failed", status);
			}
			// A zero-length token is returned but not raised as a step.
			if (token != null && token.Length > 0)
				raise_ChannelSetupStep(token);
			return token;
		}

		/// <summary>
		/// Encrypts the buffer's data (header, data, trailer) and raises TextEncrypted with it.
		/// </summary>
		public override unsafe void EncodeData(QSBuffer the_input_buffer)
		{
			// The message is laid out as header, data, trailer. For example, header 5, data 100
			// and trailer 36 give a 141-byte array with the data at offset 5. The data is the last
			// BytesToProcess bytes before DataLength.
			uint header = HeaderSize, trailer = TrailerSize;
			int length = the_input_buffer.BytesToProcess;
			byte[] message = new byte[header + length + trailer];
			Array.Copy(the_input_buffer.Bytes, the_input_buffer.DataLength - length, message, header, length);
			fixed (byte* bytes = message)
			{
				_SecBuffer* buffers = stackalloc _SecBuffer[3];
				buffers[0] = new _SecBuffer { buffer_type = Secur32.SECBUFFER_STREAM_HEADER, buffer_length = header, buffer_address = bytes };
				buffers[1] = new _SecBuffer { buffer_type = Secur32.SECBUFFER_DATA, buffer_length = (uint)length, buffer_address = bytes + header };
				buffers[2] = new _SecBuffer { buffer_type = Secur32.SECBUFFER_STREAM_TRAILER, buffer_length = trailer, buffer_address = bytes + header + length };
				_SecBufferDesc desc = new _SecBufferDesc { cBuffers = 3, pBuffers = buffers };
				EncryptMessage(&desc);
				int status = Secur32.EncryptMessage(CurrentContextPtr, 0, &desc, 0);
				Actual->status = status;
				if (status != Secur32.SEC_E_OK)
					throw new SSPIException("EncryptMessage failed", status);
				// The lengths are read back after encryption, because SSPI may report smaller
				// pieces than the sizes reserved. Only that many bytes, from the start of the
				// array, are raised.
				byte[] encrypted = new byte[buffers[0].buffer_length + buffers[1].buffer_length + buffers[2].buffer_length];
				Array.Copy(message, encrypted, encrypted.Length);
				raise_TextEncrypted(encrypted);
			}
		}

		/// <summary>
		/// Encodes each queued buffer in order until DeQueue returns null.
		/// </summary>
		public override void EncodeData(QSBDeque the_input_queue)
		{
			QSBuffer buffer;
			while ((buffer = the_input_queue.DeQueue()) != null)
				EncodeData(buffer);
		}

		/// <summary>
		/// Decrypts what arrived, together with any bytes left over from before, raising
		/// TextDecrypted for each message; an incomplete message is kept for the next call.
		/// Returns false when more data is needed.
		/// </summary>
		public override unsafe bool DecodeData(QSBuffer the_input_buffer)
		{
			// The input is the kept residual followed by the buffer's last BytesToProcess bytes
			// before DataLength.
			int left = sspieb_residual_data_buffer == null ? 0 : sspieb_residual_data_buffer.Length;
			byte[] input = new byte[left + the_input_buffer.BytesToProcess];
			if (left > 0)
				Array.Copy(sspieb_residual_data_buffer, input, left);
			Array.Copy(the_input_buffer.Bytes, the_input_buffer.DataLength - the_input_buffer.BytesToProcess, input, left, the_input_buffer.BytesToProcess);
			sspieb_residual_data_buffer = null;
			while (input.Length > 0)
			{
				fixed (byte* bytes = input)
				{
					// Decryption works in place. Buffer 0 holds all the ciphertext, and three
					// empty buffers receive the header, the plaintext, the trailer or extra bytes.
					_SecBuffer* buffers = stackalloc _SecBuffer[4];
					buffers[0] = new _SecBuffer { buffer_type = Secur32.SECBUFFER_DATA, buffer_length = (uint)input.Length, buffer_address = bytes };
					for (int i = 1; i < 4; i++)
						buffers[i] = new _SecBuffer { buffer_type = Secur32.SECBUFFER_EMPTY };
					_SecBufferDesc desc = new _SecBufferDesc { cBuffers = 4, pBuffers = buffers };
					DecryptMessage(&desc);
					// The status is read back from the context block, where the decrypt call
					// stores it, rather than taken from a return value.
					int status = Actual->status;
					if (status == Secur32.SEC_E_INCOMPLETE_MESSAGE)
					{
						// Incomplete: every input byte is kept for the next call, and false
						// reports that more data is needed.
						sspieb_residual_data_buffer = input;
						return false;
					}
					if (status != Secur32.SEC_E_OK)
						throw new SSPIException("DecryptMessage failed", status);
					byte[] extra = null;
					// Plaintext buffers raise TextDecrypted. An EXTRA buffer is the start of the
					// next message, taken from the input's tail. For example, 300 input bytes with
					// 50 extra copy bytes 250 to 299, and the loop decrypts those next.
					for (int i = 1; i < 4; i++)
					{
						if (buffers[i].buffer_type == Secur32.SECBUFFER_DATA)
						{
							byte[] text = new byte[buffers[i].buffer_length];
							Marshal.Copy((IntPtr)buffers[i].buffer_address, text, 0, text.Length);
							raise_TextDecrypted(text, status);
						}
						else if (buffers[i].buffer_type == Secur32.SECBUFFER_EXTRA)
						{
							extra = new byte[buffers[i].buffer_length];
							Array.Copy(input, input.Length - extra.Length, extra, 0, extra.Length);
						}
					}
					// With no extra bytes, an empty array ends the loop and the call returns true.
					input = extra ?? new byte[0];
				}
			}
			return true;
		}

		/// <summary>
		/// Each buffer's false result is not passed on. A partial message simply waits in the
		/// residual buffer for the next buffer.
		/// </summary>
		public override void DecodeData(QSBDeque the_input_queue)
		{
			QSBuffer buffer;
			while ((buffer = the_input_queue.DeQueue()) != null)
				DecodeData(buffer);
		}
	}
}
