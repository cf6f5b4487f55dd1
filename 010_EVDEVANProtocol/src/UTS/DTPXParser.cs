/*
 * Parses DTPX control, data, release and terminate messages on top of TP0Parser, reading through
 * Get8, Get16 and Skip against remaining_message_length. ProcessCc fires Connected once an ENDX
 * arrives with no unknown tags. ProcessDc, ProcessDr when passing through, and ProcessDt without
 * INT-1 processing copy the message behind a rebuilt header into a new deque. Otherwise ProcessDr
 * reports ConnectFailed, and ProcessDt checks the INT-1 tag sequence and hands any label to the
 * assembler.
 */
using System;
using System.Linq;
using EVDEVAN.Core.Queue;
using EVDEVAN.Core.Net;
using EVDEVAN.Core.Log4Net;
using static EVDEVAN.Core.Net.NetEnums;

namespace EVDEVAN.Protocol.UTS
{
	/// <summary>
	/// UTS Data Transfer Protocol Extension (DTPX) Parser
	/// </summary>
	public class DTPXParser : TP0Parser
	{
		private static EvdevanLogger LogTrace
			= LoggerManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Chooses whether ProcessDt checks the INT-1 sequence itself or copies the message out.
		/// </summary>
		private bool do_process_int1;


		/// <summary>
		/// In this class these return null and ignore assignment; subclasses may override them.
		/// </summary>
		protected virtual Byte[] AUFromHost
		{
			get { return (null); }
			set { }
		}
		protected virtual Byte[] AUToHost
		{
			get { return (null); }
			set { }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="the_calling_user"></param>
		/// <param name="the_deque"></param>
		/// <param name="process_int1"></param>
		public DTPXParser (IPAUser the_calling_user, QSBDeque the_deque, bool process_int1)
			: base (the_calling_user, the_deque)
		{
			LogTrace.Trace (this, "Constructed with {0}", the_deque);
			this.do_process_int1 = process_int1;
		}

		/// <summary>
		/// Process a File Transfer Control Message .......
		/// </summary>
		public override void ProcessCc ()
		{
			int count;
			bool found_error = false;
			bool got_endx = false;

			LogTrace.Trace (this, "DTPX Entered - FML/RML: {0}/{1}", this.full_message_length, this.remaining_message_length);

			// The base class consumes the message header before the items are scanned.
			base.ProcessCc ();

			while (this.remaining_message_length > 0)
			{
				switch (this.Get8 ())
				{
					// These values equal Int1.Int1_To and Int1.Int1_From; such items have a
					// one-byte length and are skipped.
					case 0xF1:
					case 0xF2:
						count = this.Get8 ();
						this.Skip (count);
						break;

					case 0x8E:	// ENDX
						got_endx = true;
						break;

					// This item has a two-byte length and is skipped.
					case 0x3E:
						count = this.Get16 ();
						this.Skip (count);
						break;

					default:
						// Scanning does not stop on an unknown tag: the next byte is read as a
						// tag, and Connected is not fired.
						found_error = true;
						break;
				}
			}

			if (!found_error)
			{
				if (got_endx)
				{
					this.ParserOwner.FireStateChange (SocketChannelState.Connected, null);
				}
			}

			LogTrace.Trace (this, "DTPX Exiting - FML/RML: {0}/{1}", this.full_message_length, this.remaining_message_length);
		}

		/// <summary>
		/// Process a File Transfer Data Message .......
		/// </summary>
		public override QSBDeque ProcessDc ()
		{
			byte[] msg;

			LogTrace.Trace (this, "DTPX Entered - FML/RML: {0}/{1}", this.full_message_length, this.remaining_message_length);

			// The buffer is four bytes longer than the message. For full_message_length 10, it is
			// 14 bytes long, with bytes 2–3 set to 0x00 0x0E and byte 4 set to 9.
			msg = new byte [this.full_message_length + 4];

			msg [0] = 0x03;
			msg [1] = 0x00;
			msg [2] = (byte) ((this.full_message_length + 4) / 256);
			msg [3] = (byte) ((this.full_message_length + 4) % 256);
			msg [4] = (byte) (this.full_message_length - 1);
			msg [5] = 0xC0;
			this.ExtractMessage (msg, 6);

			QSBDeque the_deque = new QSBDeque (512);

			the_deque.EnQueue (new QSBuffer (msg, this.full_message_length + 4));

			return (the_deque);
		}

		/// <summary>
		/// Process a File Transfer Release Message .......
		/// </summary>
		public override QSBDeque ProcessDr ()
		{
			byte[] msg;
			QSBDeque the_deque = null;

			LogTrace.Trace (this, "DTPX Entered - FML/RML: {0}/{1}", this.full_message_length, this.remaining_message_length);

			if (this.ParserOwner.PassingThrough)
			{
				msg = new byte [this.full_message_length + 4];

				msg [0] = 0x03;
				msg [1] = 0x00;
				msg [2] = (byte) ((this.full_message_length + 4) / 256);
				msg [3] = (byte) ((this.full_message_length + 4) % 256);
				// A release is all header, so its header length is the message length less one.
				msg [4] = (byte) (this.full_message_length - 1);
				msg [5] = 0x80;

				this.ExtractMessage (msg, 6);

				the_deque = new QSBDeque (512);

				the_deque.EnQueue (new QSBuffer (msg, this.full_message_length + 4));
			}
			else
			{
				base.ProcessDr ();

				// Either way the release is reported as ConnectFailed; a peer message, when
				// present, becomes the exception text.
				if (this.peer_error_message != null)
				{
					this.ParserOwner.FireStateChange (SocketChannelState.ConnectFailed, new Exception (this.peer_error_message));
				}
				else
				{
					this.ParserOwner.FireStateChange (SocketChannelState.ConnectFailed, new Exception ("Remote host requested session disconnect"));
				}

				// Cleared so that a later release does not reuse a stale message.
				this.peer_error_message = null;
			}

			return (the_deque);
		}

		/// <summary>
		/// Process a File Transfer Terminate Message .......
		/// </summary>
		public override QSBDeque ProcessDt ()
		{
			LogTrace.Verbose (this, "DTPX Entered - FML/RML: {0}/{1}", this.full_message_length, this.remaining_message_length);

			base.ProcessDt ();
			if (this.do_process_int1)
			{
				byte tag;

				// One byte is consumed and ignored before the tag.
				this.Get8 ();

				tag = this.Get8 ();
				if (tag != 0x8E)
				{
					// Besides a lone ENDX, the only accepted form is a 0xC2 label with a one-byte
					// length followed by ENDX; anything else throws.
					if (tag != 0xC2)
					{
						throw new ApplicationException ("Improper DTPX sequence encountered");
					}
					else
					{
						byte len, i;
						byte[] temp;
						len = this.Get8 ();
						temp = new byte[len];
						for (i = 0; i < len; i++)
						{
							temp[i] = this.Get8 ();
						}

						((DTPXAssembler) (this.ParserOwner.Assembler)).SaveAULabel (temp);
					}
					tag = this.Get8 ();
					if (tag != 0x8E)
					{
						throw new ApplicationException ("Improper DTPX sequence encountered");
					}
				}
				// In INT-1 mode nothing is queued to the caller.
				return (null);
			}
			else
			{
				Byte[] msg = new Byte[this.full_message_length + 4];

				msg [0] = 0x03;
				msg [1] = 0x00;
				msg [2] = (byte) ((this.full_message_length + 4) / 256);
				msg [3] = (byte) ((this.full_message_length + 4) % 256);
				msg [4] = 0x02;
				msg [5] = 0xF0;
				this.ExtractMessage (msg, 6);

				// The deque is sized at full_message_length + 10, while the buffer queued holds
				// full_message_length + 4 bytes.
				QSBDeque the_deque = new QSBDeque (this.full_message_length + 6 + 4);

				the_deque.EnQueue (new QSBuffer (msg, this.full_message_length + 4));
				return (the_deque);
			}
		}

	}
}
