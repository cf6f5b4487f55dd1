using EVDEVAN.Core;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    /// <summary>
	/// Represents a ticket for a CGI/SSPI that can be embedded
	/// in a response to the client.  Contians the ticket
	/// to be sent plus the 'type'.
	/// </summary>
	public class SPSOTicket
	{
		#region Fields
		private byte spsoticket_type;
		private byte[] spsoticket_ticket;
        #endregion

        #region Constructors
        /// <summary>
	    /// Constructor when the ticket is passed as bytes
	    /// </summary>
	    public SPSOTicket(byte type, byte[] ticket)
	    {
	        spsoticket_type = type;
	        // The array is kept by reference, not copied.
	        spsoticket_ticket = ticket;
	    }

        /// <summary>
        /// Constructor when the ticket is passed as a string
        /// </summary>
        public SPSOTicket(byte type, string ticket) : this(type, ByteArrayFormater.FromASCIIString(ticket)) { }
		#endregion

		#region Properties
		public int Length
		{
			// Throws if the ticket array was null.
			get { return spsoticket_ticket.Length; }
		}

		public byte[] Ticket
		{
			get { return spsoticket_ticket; }
		}

		public byte TicketType
		{
			get { return spsoticket_type; }
		}
		#endregion
	}
}
