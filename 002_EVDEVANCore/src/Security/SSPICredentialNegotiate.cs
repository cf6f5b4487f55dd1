/*
 * Builds and owns a native Windows auth-identity block for the Negotiate package, and hands it to
 * the base credential when credentials are acquired. The constructor allocates the block and sets
 * its version, size and Unicode flags. The AltUser, AltDomain, AltPassword and PackageList setters
 * each copy a string into its own HGlobal allocation, then store its pointer and character count
 * in fixed slots of the block. AcquireCredentials passes that block on, so the Alt* values must be
 * set before it is called. Disposal frees the string allocations and then the block, before the
 * base class releases its handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using EVDEVAN.Core.Log4Net;

using EVDEVAN.Core.Security.Unmanaged;

namespace EVDEVAN.Core.Security
{
	public class SSPICredentialNegotiate : SSPICredential, IDisposable
	{
		// flags
		[Flags]
		public enum PackageFlags
		{
			Kerberos = 1,
			NTLM = 2
		}

		[Flags]
		public enum IdentityFlags
		{
			Identity_ANSI = 1,
			Identity_UNICODE = 2,
			IdentityOnly = 8
		}
		
		/// <summary>
		/// Native identity block, read and written through fixed pointer and int slots. It is null
		/// once OnFinalize has released it, and after that the accessors must not be used.
		/// </summary>
		private unsafe _SEC_WINNT_AUTH_IDENTITY_EXW *sspin_cred_data;

		/// <summary>
		/// A Negotiate (Kerberos/NTLM) credential; its identity block starts empty (the caller's own
		/// logon) and the Alt* properties fill it.
		/// </summary>
		public unsafe SSPICredentialNegotiate(long steeringNumber, bool isClient)
			: base("Negotiate", steeringNumber, isClient, ISecureEngineCredentialValidationExceptions.None)
		{
			sspin_cred_data = (_SEC_WINNT_AUTH_IDENTITY_EXW*)Native.MemAlloc((uint)sizeof(_SEC_WINNT_AUTH_IDENTITY_EXW));
			sspin_cred_data->Version = 0x200; // SEC_WINNT_AUTH_IDENTITY_VERSION
			sspin_cred_data->Length = (uint)sizeof(_SEC_WINNT_AUTH_IDENTITY_EXW);
			sspin_cred_data->Flags = (uint)IdentityFlags.Identity_UNICODE;
		}

		private void OnDispose()
		{
			LogTrace.Info(this);
			// The base class sets disposed once it has released the credential handle.
			if (!disposed)
			{
				OnFinalize();
			}
		}

		private unsafe void OnFinalize()
		{
			LogTrace.Verbose(this);
			void* buffer;
			_SEC_WINNT_AUTH_IDENTITY_EXW *sec_winnt_auth_identity_exwPointer = sspin_cred_data;
			if (sec_winnt_auth_identity_exwPointer != null)
			{
				// Pointer slot 4 holds the AltDomain text, slot 6 AltPassword, slot 9 PackageList
				// and slot 2 AltUser. Each was made by StringToHGlobalUni, so FreeHGlobal is the
				// matching release, and a slot that was never set is skipped.
				buffer = *((void**)sec_winnt_auth_identity_exwPointer + 4);
				if (buffer != null)
				{
					Marshal.FreeHGlobal((IntPtr)buffer);
				}
				buffer = *((void**)sspin_cred_data + 6);
				if (buffer != null)
				{
					Marshal.FreeHGlobal((IntPtr)buffer);
				}
				buffer = *((void**)sspin_cred_data + 9);
				if (buffer != null)
				{
					Marshal.FreeHGlobal((IntPtr)buffer);
				}
				buffer = *((void**)sspin_cred_data + 2);
				if (buffer != null)
				{
					Marshal.FreeHGlobal((IntPtr)buffer);
				}
				SSPIWrapperCalls.delete(sec_winnt_auth_identity_exwPointer);
				// Clearing the field makes any later OnFinalize a no-op.
				sspin_cred_data = null;
			}
		}

		public unsafe virtual void AcquireCredentials(string alternatePrincipal, SSPICredential.CredentialUseFlagType fCredentialUse)
		{
			// The principal is copied into native UTF-16 memory and passed as the principal name,
			// with the identity block as the credential data.
			IntPtr hGlobalUni = Marshal.StringToHGlobalUni(alternatePrincipal);
			char* chrPointer = (char*)hGlobalUni.ToPointer();
			base.AcquireCredentials(chrPointer, fCredentialUse, SSPICredential.CredentialFlagType.NONE, sspin_cred_data);
		}

		public unsafe string AltDomain
		{
			get
			{
				return Marshal.PtrToStringUni((IntPtr)(*((void**)sspin_cred_data + 4)), *((int*)sspin_cred_data + 5));
			}
			// The old allocation is freed before the new one is stored, so repeated sets do not
			// pile up. The count is in UTF-16 code units without the terminator: "CORP" stores 4,
			// and the getter reads back exactly 4 characters.
			set
			{
				if (*((void**)sspin_cred_data + 4) != null)
				{
					Marshal.FreeHGlobal((IntPtr)(*((void**)sspin_cred_data + 4)));
				}
				*((void**)sspin_cred_data + 4) = Marshal.StringToHGlobalUni(value).ToPointer();
				*((int*)sspin_cred_data + 5) = value.Length;
			}
		}

		public unsafe string AltPassword
		{
			get
			{
				return Marshal.PtrToStringUni((IntPtr)(*((void**)sspin_cred_data + 6)), *((int*)sspin_cred_data + 7));
			}
			set
			{
				if (*((void**)sspin_cred_data + 6) != null)
				{
					Marshal.FreeHGlobal((IntPtr)(*((void**)sspin_cred_data + 6)));
				}
				*((void**)sspin_cred_data + 6) = Marshal.StringToHGlobalUni(value).ToPointer();
				*((int*)sspin_cred_data + 7) = value.Length;
			}
		}

		public unsafe string AltUser
		{
			get
			{
				return Marshal.PtrToStringUni((IntPtr)(*((void**)sspin_cred_data + 2)), *((int*)sspin_cred_data + 3));
			}
			set
			{
				if (*((void**)sspin_cred_data + 2) != null)
				{
					Marshal.FreeHGlobal((IntPtr)(*((void**)sspin_cred_data + 2)));
				}
				*((void**)sspin_cred_data + 2) = Marshal.StringToHGlobalUni(value).ToPointer();
				*((int*)sspin_cred_data + 3) = value.Length;
			}
		}

		/// <summary>
		/// Reads and writes int slot 8 of the block directly, with no translation of the enum
		/// value.
		/// </summary>
		public unsafe SSPICredentialNegotiate.IdentityFlags AuthIdentityFlags
		{
			get
			{
				return (SSPICredentialNegotiate.IdentityFlags)(*((int*)sspin_cred_data + 8));
			}
			set
			{
				*((int*)sspin_cred_data + 8) = (int)value;
			}
		}

		/// <summary>
		/// Returns the same pointer that AcquireCredentials passes on, which becomes null after
		/// disposal.
		/// </summary>
		public unsafe override void* CredData
		{
			get
			{
				return sspin_cred_data;
			}
		}

		public unsafe string PackageList
		{
			get
			{
				return Marshal.PtrToStringUni((IntPtr)(*((void**)sspin_cred_data + 9)), *((int*)sspin_cred_data + 10));
			}
			set
			{
				if (*((void**)sspin_cred_data + 9) != null)
				{
					Marshal.FreeHGlobal((IntPtr)(*((void**)sspin_cred_data + 9)));
				}
				*((void**)sspin_cred_data + 9) = Marshal.StringToHGlobalUni(value).ToPointer();
				*((int*)sspin_cred_data + 10) = value.Length;
			}
		}

		/// <summary>
		/// Explicit disposal runs the guarded OnDispose, while finalization runs OnFinalize
		/// unguarded. In both cases the base Dispose sits in a finally, so it runs after the block
		/// is freed and still runs if freeing throws.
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
