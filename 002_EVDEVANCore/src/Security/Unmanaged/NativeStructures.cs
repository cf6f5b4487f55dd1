// The Windows SSPI and CryptoAPI structures the engines and the certificate helper use, laid out
// as secur32.dll and crypt32.dll define them for a 32-bit process (the engines' fixed offsets
// assume one).
using System.Runtime.InteropServices;

/// <summary>SecHandle (CredHandle, CtxtHandle).</summary>
[StructLayout(LayoutKind.Sequential)]
public struct _SecHandle
{
	public int dwLower;
	public int dwUpper;
}

/// <summary>SecBuffer: cbBuffer, BufferType, pvBuffer.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SecBuffer
{
	public uint buffer_length;
	public uint buffer_type;
	public void* buffer_address;
}

/// <summary>SecBufferDesc.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SecBufferDesc
{
	public uint ulVersion;
	public uint cBuffers;
	public _SecBuffer* pBuffers;
}

/// <summary>LARGE_INTEGER (TimeStamp).</summary>
[StructLayout(LayoutKind.Sequential)]
public struct _LARGE_INTEGER
{
	public uint LowPart;
	public int HighPart;
}

/// <summary>CERT_CONTEXT.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _CERT_CONTEXT
{
	public uint dwCertEncodingType;
	public byte* pbCertEncoded;
	public uint cbCertEncoded;
	public void* pCertInfo;
	public void* hCertStore;
}

/// <summary>SCHANNEL_CRED.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SCHANNEL_CRED
{
	public uint dwVersion;
	public uint cCreds;
	public _CERT_CONTEXT** paCred;
	public void* hRootStore;
	public uint cMappers;
	public void** aphMappers;
	public uint cSupportedAlgs;
	public uint* palgSupportedAlgs;
	public uint grbitEnabledProtocols;
	public uint dwMinimumCipherStrength;
	public uint dwMaximumCipherStrength;
	public uint dwSessionLifespan;
	public uint dwFlags;
	public uint dwCredFormat;
}

/// <summary>SEC_WINNT_AUTH_IDENTITY_EXW.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _SEC_WINNT_AUTH_IDENTITY_EXW
{
	public uint Version;
	public uint Length;
	public char* User;
	public uint UserLength;
	public char* Domain;
	public uint DomainLength;
	public char* Password;
	public uint PasswordLength;
	public uint Flags;
	public char* PackageList;
	public uint PackageListLength;
}
