/*
 * Declares the secur32.dll SSPI entry points, together with the status, buffer-type and flag
 * constants that the engines and Module1 compare against. The signatures use raw pointers, so
 * callers pass pinned or native memory directly.
 */
using System.Runtime.InteropServices;

namespace EVDEVAN.Core.Security.Unmanaged
{
	/// <summary>
	/// The secur32.dll calls (SSPI). Windows only.
	/// </summary>
	internal static unsafe class Secur32
	{
		public const int SEC_E_OK = 0;
		public const int SEC_I_CONTINUE_NEEDED = 0x00090312;
		public const int SEC_I_COMPLETE_NEEDED = 0x00090313;
		public const int SEC_I_COMPLETE_AND_CONTINUE = 0x00090314;
		/// <summary>
		/// Returned when the input holds only part of a message. Callers keep the bytes and retry
		/// once more arrive.
		/// </summary>
		public const int SEC_E_INCOMPLETE_MESSAGE = unchecked((int)0x80090318);
		public const uint SECPKG_ATTR_STREAM_SIZES = 4;
		public const uint SECBUFFER_EMPTY = 0;
		public const uint SECBUFFER_DATA = 1;
		public const uint SECBUFFER_TOKEN = 2;
		public const uint SECBUFFER_EXTRA = 5;
		public const uint SECBUFFER_STREAM_TRAILER = 6;
		public const uint SECBUFFER_STREAM_HEADER = 7;
		/// <summary>
		/// With this request bit, SSPI allocates output tokens itself, and they must be released
		/// with FreeContextBuffer.
		/// </summary>
		public const uint ISC_REQ_ALLOCATE_MEMORY = 0x100;
		public const uint SECURITY_NATIVE_DREP = 0x10;

		/// <summary>
		/// String arguments are raw char pointers, so callers must supply null-terminated UTF-16
		/// memory, such as StringToHGlobalUni returns.
		/// </summary>
		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		public static extern int AcquireCredentialsHandleW(char* pszPrincipal, char* pszPackage, uint fCredentialUse, void* pvLogonId,
			void* pAuthData, void* pGetKeyFn, void* pvGetKeyArgument, _SecHandle* phCredential, _LARGE_INTEGER* ptsExpiry);

		[DllImport("secur32.dll")]
		public static extern int FreeCredentialsHandle(_SecHandle* phCredential);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		public static extern int InitializeSecurityContextW(_SecHandle* phCredential, _SecHandle* phContext, char* pszTargetName, uint fContextReq,
			uint Reserved1, uint TargetDataRep, _SecBufferDesc* pInput, uint Reserved2, _SecHandle* phNewContext, _SecBufferDesc* pOutput,
			uint* pfContextAttr, _LARGE_INTEGER* ptsExpiry);

		[DllImport("secur32.dll")]
		public static extern int AcceptSecurityContext(_SecHandle* phCredential, _SecHandle* phContext, _SecBufferDesc* pInput, uint fContextReq,
			uint TargetDataRep, _SecHandle* phNewContext, _SecBufferDesc* pOutput, uint* pfContextAttr, _LARGE_INTEGER* ptsExpiry);

		[DllImport("secur32.dll")]
		public static extern int CompleteAuthToken(_SecHandle* phContext, _SecBufferDesc* pToken);

		[DllImport("secur32.dll")]
		public static extern int DeleteSecurityContext(_SecHandle* phContext);

		[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
		public static extern int QueryContextAttributesW(_SecHandle* phContext, uint ulAttribute, void* pBuffer);

		/// <summary>
		/// Both calls change the buffers in place and update each SecBuffer's length and type. This
		/// is why callers read lengths and types back after the call.
		/// </summary>
		[DllImport("secur32.dll")]
		public static extern int EncryptMessage(_SecHandle* phContext, uint fQOP, _SecBufferDesc* pMessage, uint MessageSeqNo);

		[DllImport("secur32.dll")]
		public static extern int DecryptMessage(_SecHandle* phContext, _SecBufferDesc* pMessage, uint MessageSeqNo, uint* pfQOP);

		/// <summary>
		/// Releases memory that SSPI allocated, such as output tokens. It is not used for memory
		/// from Marshal or Native.
		/// </summary>
		[DllImport("secur32.dll")]
		public static extern int FreeContextBuffer(void* pvContextBuffer);
	}
}
