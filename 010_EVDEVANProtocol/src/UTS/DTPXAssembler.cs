using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol.Emulation.UTS;

namespace EVDEVAN.Protocol.UTS
{
	/// <summary>
	/// Summary description for DTPXAssembler.
	/// </summary>
	public class DTPXAssembler : TP0Assembler
	{
		private ArrayList	au_list;
		private bool dtpxa_sent_a_ticket;

		/// <summary>
		/// This hides the base property and casts the parser to DTPXParser, so the owner's parser
		/// must be of that type.
		/// </summary>
		private bool HasAdvancedPeer
		{
			get
			{
				return ((DTPXParser)base.AssemblerOwner.Parser).IsAdvancedPeer;
			}
		}

		internal bool SentATicket
		{
			get
			{
				return(dtpxa_sent_a_ticket);
			}
		}

		public DTPXAssembler(IPAUser the_calling_user, QSBDeque the_deque) 
            : base(the_calling_user, the_deque)
		{
			au_list = new ArrayList(5);
			LogTrace.Trace(this, "Constructed with {0}", the_deque);			
		}

		/// <summary>
		/// This function builds a TP0 CC message.
		/// </summary>
		public override void BuildCc()
		{
			base.BuildCc();

			// Each station entry is the option code, a length of 1 and one space byte; the end
			// marker closes the list.
			Put8(DTPX.DTPX_To); // To date header opt.
			Put8(1);
			Put8(UTSCodes.UTS_sp);
			Put8(DTPX.DTPX_From); // From date header opt.
			Put8(1);
			Put8(UTSCodes.UTS_sp);
			Put8(DTPX.DTPX_EndX); // End of date header.
		}

		/// <summary>
		/// This function builds a TP0 CR message.
		/// </summary>
		public void BuildCr(IDTPXSessionConfiguration the_session_config, 
							string the_station_name,
							string	callers_guid,
							string	client_license_type
						   )
		{
			base.BuildCr(the_session_config.CallingTSAP, the_session_config.EndPoint,
						callers_guid, client_license_type);

			Put8(DTPX.DTPX_Ver);
			Put8(DTPX.DTPX_Version);
			Put8(DTPX.DTPX_From); // From date header opt.
			PutBytesWithLen8(the_station_name);
			Put8(DTPX.DTPX_To); // To date header opt.
			PutBytesWithLen8(the_session_config.ApplicationName);
			Put8(DTPX.DTPX_EndX); // End of date header.
		}
		public void BuildCr(IDTPXSessionConfiguration the_session_config, 
							string the_station_name,
							string	callers_guid
						   )
		{
			BuildCr(the_session_config, the_station_name, callers_guid, null);
		}
		public void BuildCr(IDTPXSessionConfiguration the_session_config, 
							string the_station_name)
		{
			BuildCr(the_session_config, the_station_name,null);
		}

		/// <summary>
		/// This function builds a TP0 DC message.
		/// </summary>
		public override void BuildDc()
		{
			base.BuildDc();
		}

		/// <summary>
		/// This function builds a TP0 DR message.
		/// </summary>
		public override void BuildDr(Exception ex)
		{
			base.BuildDr(ex);
		}

		/// <summary>
		/// This function builds a TP0 DT message.
		/// </summary>
		public override void BuildDt()
		{
			base.BuildDt();
			// The count is read before the lock is taken, so a label added at that moment waits
			// for the next data frame.
			if(au_list.Count!=0)
			{
				// The lock is released only on a normal exit, so an exception during Put8 leaves
				// the list locked.
				Monitor.Enter(au_list);
				for(int i=0; i<au_list.Count; i++)
				{
					byte[] aus = (byte[])au_list[i];
					Put8(DTPX.DTPX_AUl);
					// The length is stored in one byte, so each label must be at most 255 bytes
					// long.
					Put8((byte)aus.Length);
					for (int j=0; j<aus.Length; j++)
                    {
						Put8(aus[j]);
					}
				}
				au_list.Clear();
				Monitor.Exit(au_list);
			}
			Put8(DTPX.DTPX_EndX); // end marker			
		}

		/// <summary>
		/// This function builds the FA-SEC packet.
		/// </summary>
		public bool BuildFASec(SPSOTicket ticket)
		{
			// A ticket with a length of zero produces no frame and does not set the sent flag.
			if(ticket.Length>0)
			{
				dtpxa_sent_a_ticket = true;
				// The security packet follows the data header and its end marker in the same
				// frame.
				BuildDt();
				Put8(0xfa); // Security packet
				Put8(0x01);
				Put8(ticket.TicketType);
				// The length is written big-endian in two bytes, so the ticket must be shorter
				// than 65536 bytes.
				Put8((byte)(ticket.Length>>8));
				Put8((byte)(ticket.Length&0xff));
				CopyBytes(ticket.Ticket);
				LogTrace.Trace(this, "Ticket packet {0:dump}", deque);
			}
			return ticket.Length!=0;
		}
		/// <summary>
		/// This function builds the TP0 message.
		/// </summary>
		public override void FixUp()
		{
			base.FixUp();
		}


		internal void SaveAULabel(byte[] au_label)
		{
			// Labels are queued here and emptied by the next BuildDt, which locks the same list.
			Monitor.Enter(au_list);
			au_list.Add(au_label);
			Monitor.Exit(au_list);
		}

		private static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
