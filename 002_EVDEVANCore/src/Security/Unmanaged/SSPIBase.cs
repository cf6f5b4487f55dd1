using System.Runtime.InteropServices;

namespace EVDEVAN.Core.Security.Unmanaged
{
	/// <summary>
	/// The per-context block an engine works through, at the offsets SSPIEngineBase reads (32-bit
	/// layout): the credential and context handles, the last SSPI status, the stream sizes, the
	/// decrypted and encrypted messages, and two flags.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 108)]
	public unsafe struct SSPIBase
	{
		[FieldOffset(0)] public _SecHandle* credential_handle;
		[FieldOffset(4)] public uint requested_attributes;
		[FieldOffset(8)] public uint context_attributes;
		[FieldOffset(56)] public _SecHandle context;
		[FieldOffset(16)] public _SecHandle* context_handle;
		[FieldOffset(20)] public int status;
		/// <summary>SecPkgContext_StreamSizes: header, trailer, maximum message, buffers, block size.</summary>
		[FieldOffset(24)] public uint header_size;
		[FieldOffset(28)] public uint trailer_size;
		[FieldOffset(32)] public uint maximum_message;
		[FieldOffset(36)] public uint buffer_count;
		[FieldOffset(40)] public uint block_size;
		[FieldOffset(44)] public byte sizes_known;
		[FieldOffset(48)] public _LARGE_INTEGER expiry;
		[FieldOffset(68)] public byte* decrypted_message;
		[FieldOffset(84)] public int decrypted_message_size;
		[FieldOffset(92)] public byte* encrypted_message;
		[FieldOffset(96)] public int encrypted_message_size;
		[FieldOffset(104)] public byte reset_peer_data_buffer;
		[FieldOffset(105)] public byte decrypt_token_buffer_status;
	}

	/// <summary>
	/// The same block as seen by the native calls of SSPIWrapperCalls and Native.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SSPIWrapper
	{
		public SSPIBase block;
	}

	/// <summary>
	/// A SecBufferDesc with the buffers it owns (20 bytes in a 32-bit process).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct SSPIBufferDesc
	{
		public _SecBufferDesc desc;
		public uint buffer_count;
		public _SecBuffer* buffers;
	}
}
