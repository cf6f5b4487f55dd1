using System;
using System.Reflection;
using System.Threading;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
    

	/// <summary>
	/// Structure description for TP0Assembler.
	/// </summary>
	public class TP0Assembler : AssemblerBase
	{
		private UInt16 local;
		private int	remote;
		private byte	osi_header_len;

		private bool HasAdvancedPeer
		{
			get
			{
				return ((TP0Parser)base.AssemblerOwner.Parser).IsAdvancedPeer;
			}
		}
		/// <summary>
		/// This function initializes the TP0 header.
		/// </summary>
		protected TP0Assembler(IPAUser the_calling_user, QSBDeque the_deque)
			: base(the_calling_user,the_deque)
		{
			LogTrace.Trace(this, "Constructed with {0}", the_deque);
		}

		/// <summary>
		/// This function builds a TP0 CC message.
		/// </summary>
		public virtual void BuildCc()
		{
			TP0.EAObyte1Type b1 = 0;
			int len = 0;

			BuildOSICommon(TP0.OSICmd.Cc);
			Put8(0); // no base options
			// b1 starts at zero and is never set, so the extended options block is written only if
			// b1 is given a nonzero value.
			if(HasAdvancedPeer && b1 != 0)
			{
				Put8((byte)TP0.OSIOpt.Extended_Advanced_Options); // EAO
				Put8((byte)(len+1));
				Put8((byte)b1);
			}
			// The byte count here includes the leading version byte, the zero byte, the three
			// reserved bytes and the length byte, so those five bytes are subtracted to get the
			// header length.
			osi_header_len = (byte)(this.ByteCount - 4 - 1);

		}

		/// <summary>
		/// This function builds a TP0 CR message.
		/// </summary>
		public virtual void BuildCr
		(
			string calling_tsap, 
			string called_tsap,
			string	callers_guid,
			string	client_license_type
		)
		{
			TP0.EAObyte1Type EAOByte1;
			int len;

			EAOByte1 = 0;
			len = 1;
			BuildOSICommon(TP0.OSICmd.Cr, false);
			Put16(0); //Temporarily set the message length to zeros
			// References are drawn from a shared counter with Interlocked, so concurrent sessions
			// never get the same local reference; the value is cut to 16 bits and wraps.
			local = (UInt16)Interlocked.Increment(ref TP0.tp0_local);
			PutU16(local);
			Put8(0); //Set the TPDU size
			if (UseAdvancedOptions)
			{
				Put8((byte)TP0.OSIOpt.Extended_Advanced_Options); // EAO
				if(callers_guid!=null)
				{
					EAOByte1 = TP0.EAObyte1Type.EAOB1Guid;
					len += callers_guid.Length;
				}
				if (client_license_type != null)
                {
					EAOByte1 |= TP0.EAObyte1Type.EAOB1ClientType;
					// The extra byte counts the length prefix that PutBytesWithLen8 writes before
					// the client type text.
					len += client_license_type.Length +1;
				}
				// A length of 1 means that neither the GUID nor the client type was supplied, so a
				// zero length byte is written instead of length and flags.
				if(len!=1)
				{
					Put8((byte)len); // EAO Length
					Put8((byte)EAOByte1);
				}
				else // required for subsequent
				{ 
					Put8(0);
				}
				if(callers_guid!=null)
				{
					// The GUID is written with no length prefix, so the peer can only read it if
					// it has exactly Guid_Length characters.
					if(callers_guid.Length!=TP0.Guid_Length)
                    {
						throw new System.ApplicationException("Internal error");
					}
					PutString(callers_guid);
				}
				if (client_license_type != null)
				{
					PutBytesWithLen8(client_license_type);
				}
			}
			Put8((byte)TP0.OSIOpt.CallingTSAP);
			PutBytesWithLen8(calling_tsap);
			Put8((byte)TP0.OSIOpt.CalledTSAP);
			PutBytesWithLen8(called_tsap);

			osi_header_len = (byte)(this.ByteCount - 4 - 1);
		}

		/// <summary>
		/// This function builds a TP0 DC message.
		/// </summary>
		public virtual void BuildDc()
		{
			BuildOSICommon(TP0.OSICmd.Dc);
			// A disconnect frame carries only the command byte and the two zero references, so its
			// header length is the fixed value 5.
			osi_header_len = 5;
		}

		/// <summary>
		/// This function builds a TP0 DR message.
		/// </summary>
		public virtual void BuildDr(Exception ex)
		{
			BuildOSICommon(TP0.OSICmd.Dr);
			Put8(0xe0); // reason
			if(ex!=null)
			{
				Put8((byte)TP0.OSIOpt.Extended_Disconnect_Reason);
				PutBytesWithLen8(ex.Message);
				// Two is added for the option code and its length byte; for example, a message of
				// 10 characters gives 12, and after adding 6 the total is 18.
				osi_header_len = (byte)(2+ex.Message.Length);
			}
			else
			{
				osi_header_len = 0;
			}
			// The six bytes are the command, the two 16-bit references and the reason byte.
			osi_header_len += 6;
		}

		/// <summary>
		/// This function builds a TP0 DT message.
		/// </summary>
		public virtual void BuildDt()
		{
			BuildOSICommon(TP0.OSICmd.Dt, false);
			Put8 (0x80); // EOT
			osi_header_len = (byte)(this.ByteCount - 4 - 1);
		}

		public override void FixUp()
		{
			// FixUp goes back to the three bytes reserved by BuildTP0Header and fills in the total
			// length and the header length, so it must run after the whole frame has been built.
			this.ReserveFillStart();
			Put16((short)this.ByteCount);
			Put8(osi_header_len);
			this.ReserveFillEnd();
		}
		
		/// <summary>
		/// This function sends the TPDU over the socket.
		/// </summary>
		public void SendTPDU()
		{
		}

		/// <summary>
		/// This function builds the TP0 header.
		/// </summary>
		public void BuildTP0Header()
		{
			Put8(TP0.tp0_header_version);
			Put8(0);
			// These three bytes hold the 16-bit frame length and the header length, which FixUp
			// writes once the frame is complete.
			Reserve(3);
		}

		/// <summary>
		/// This function builds TP0 Common header.
		/// </summary>
		/// <param name="the_osi_command"></param>
		/// <param name="add_src_dest"></param>
		private void BuildOSICommon(TP0.OSICmd the_osi_command, bool add_src_dest)
		{
			BuildTP0Header();
			Put8 ((byte)the_osi_command);
			if (add_src_dest)
			{
				// Connect request and data frames pass false here, so they leave out these two
				// zero references.
				PutU16 (0);
				PutU16 (0);
			}
		}
		private void BuildOSICommon(TP0.OSICmd the_osi_command)
		{
			BuildOSICommon(the_osi_command, true);
		}

		private static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
