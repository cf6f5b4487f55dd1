/*
 * Reads TP0-framed messages from a shared QSBDeque, checks their headers, and records what the
 * peer announced about itself. CheckForCompleteMessage reads the 4-byte frame header (version
 * byte, zero byte, 16-bit length) and reports when a whole message is queued. Parse loops over
 * complete messages, reads the OSI header length and command byte, and calls the matching Process
 * method. It passes any deque those methods return to the owner, and may restart a paused receive.
 * The Process methods walk the option list, counting osi_header_len down through ConsumeHeader,
 * and fill the peer fields that IsAdvancedPeer, PeerClientType and PeerGuid expose. The parse
 * state fields from the base class carry a partly received message from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol;
using EVDEVAN.Protocol.Emulation;
using EVDEVAN.Protocol.Emulation.UTS;

namespace EVDEVAN.Protocol
{

    /// <summary>
    /// Summary description for TP0Parser.
    /// </summary>
    public class TP0Parser : ParserBase
    {
        /// <summary>
        /// Header bytes of the current message not yet consumed, counting from the byte after the
        /// length byte. It is loaded by Parse and counted down by ConsumeHeader, and the option
        /// loops stop when it reaches zero.
        /// </summary>
        private byte osi_header_len;

        /// <summary>
        /// Set by ProcessCc or ProcessCr when the peer sends an Extended_Advanced_Options option;
        /// nothing shown clears it again.
        /// </summary>
        private bool tp0_peer_sent_advanced_flag;
        private bool tp0_gabriel;
        /// <summary>
        /// Set only by ProcessCc, from the SPSO_Available bit of an Extended_SPSO_Options option.
        /// </summary>
        private bool tp0_SPSO;
        private string tp0_security_principal;
        protected string called_station;
        protected string calling_station;
        /// <summary>
        /// Built by ProcessDr from the status byte plus any extended disconnect reason text.
        /// </summary>
        protected string peer_error_message;
        private string tp0_peer_client_type;
        private string tp0_peer_guid;

        public bool IsAdvancedPeer
        {
            get
            {
                return (tp0_peer_sent_advanced_flag);
            }
        }
        public virtual string PeerClientType
        {
            get
            {
                return (tp0_peer_client_type);
            }
        }
        /// <summary>
        /// Works only when IsAdvancedPeer
        /// </summary>
        public string PeerGuid
        {
            get
            {
                return (tp0_peer_guid);
            }
        }

        protected TP0Parser(IPAUser the_calling_user, QSBDeque the_deque)
            : base(the_calling_user, the_deque)
        {
            peer_error_message = null;
            // Starts empty. ProcessCr replaces it with a default before reading options, so after
            // a CR it is never empty unless the peer sends an empty client type.
            tp0_peer_client_type = "";
            // Stays null until a CR is processed, after which ProcessCr guarantees a non-null
            // value.
            tp0_peer_guid = null;
            LogTrace.Trace(this, "Constructed with {0}", the_deque);
        }

        /// <summary>
        /// Acts only when no parse is in progress and more than 4 bytes are queued. The header is
        /// read once per message and its length is kept across calls, so a partly received message
        /// waits here until enough bytes arrive. Example: a header length of 20 gives
        /// full_message_length 16, and the method returns true once 16 bytes are queued.
        /// </summary>
        public override bool CheckForCompleteMessage()
        {
            bool rc = false;
            byte version;

            LogTrace.Trace(this, "{0:info}  {1:info}", deque, deque.FirstQSB);

            if (is_parse_in_progress == false && deque.QueueBytesToProcess > 4)
            {
                //The header has yet to be validated
                if (is_header_validated == false)
                {
                    version = deque.GetByte();
                    // A leading 0x15 is reported with the inner message "SSL Alert message" and
                    // the rest of the queue; Parse matches this exact message pair.
                    if (version == 0x15)
                    {
                        throw new EmulationException("Exception",
                                    new EVDEVAN.Protocol.ProtocolException("SSL Alert message",
                                    deque.GetBytes(deque.QueueBytesToProcess)));
                    }
                    if (version != TP0.tp0_header_version)
                    {
                        throw new EmulationException("Invalid protocol header: TP0_HEADER_VERSION");
                    }
                    if (deque.GetByte() != 0)
                    {
                        throw new EmulationException("Invalid protocol header: GetByte != 0");
                    }
                    // The 16-bit length includes the 4 frame header bytes, so they are subtracted
                    // to leave the body length.
                    this.full_message_length = GetU16() - 4;
                    is_header_validated = true;
                }

                // If its possible to have a complete message, indicate so and return true.
                // Otherwise leave everything as it is and return false
                if (this.full_message_length <= deque.QueueBytesToProcess)
                {
                    remaining_message_length = full_message_length;
                    // Clearing the header flag makes the next check read a fresh header, while
                    // is_parse_in_progress blocks further checks until Parse has handled this
                    // message.
                    is_header_validated = false;
                    is_parse_in_progress = true;
                    rc = true;
                }
            }
            if (rc == true)
            {
                LogTrace.Verbose(this, "Found a complete message of length {0}", full_message_length);
            }
            else if ((is_parse_in_progress == true) ||
                (deque.QueueBytesToProcess <= 4))
            {
                LogTrace.Verbose(this, "Parse in progress or < 4 bytes of input queued");
            }
            else
            {
                LogTrace.Verbose(this, "Still looking for a complete message of length {0}", full_message_length);
            }
            return (rc);
        }

        public override void Parse()
        {
            QSBDeque potential_return = null;
            bool is_deque_locked = true;
            // The lock is held only while checking the queue and is released before a message is
            // processed, so other threads can enqueue meanwhile.
            this.deque.Lock();
            LogTrace.Verbose(this, "TP0 Entered - {0:info} {1:info}", deque, deque.FirstQSB);
            try {
                while (CheckForCompleteMessage())
                {
                    deque.Unlock();
                    is_deque_locked = false;
                    potential_return = null;
                    // The first body byte is the OSI header length; each Process method must
                    // consume it down to zero, starting with the command byte.
                    this.osi_header_len = base.Get8();
                    try {
                        switch ((TP0.OSICmd)base.Get8())
                        {
                            case TP0.OSICmd.Cr:  // Connection request
                                ProcessCr();
                                break;
                            case TP0.OSICmd.Cc:
                                ProcessCc();
                                break;
                            case TP0.OSICmd.Dr:	// Disconnect request
                                potential_return = ProcessDr();
                                break;
                            case TP0.OSICmd.Dc:	// Disconnect confirm
                                potential_return = ProcessDc();
                                break;
                            case TP0.OSICmd.Dt:
                                potential_return = ProcessDt();
                                break;
                        }
                    } catch (Exception e) {
                        if (e is IPAUserException)
                        {
                            switch (((IPAUserException)e).Severity)
                            {
                                case IPAUserExceptionSeverity.Panic:
                                    LogTrace.Alert(5000, this, "TP0 parse error", e);
                                    break;
                                case IPAUserExceptionSeverity.Fatal:
                                    LogTrace.Error(5000, this, "TP0 parse error", e);
                                    break;
                                case IPAUserExceptionSeverity.Warn:
                                    LogTrace.Warn(5000, this, "TP0 parse error", e);
                                    break;
                                case IPAUserExceptionSeverity.Debug:
                                    LogTrace.Notice(5000, this, "TP0 parse error", e);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            LogTrace.Error(this, "Exception in parse routine", e);
                        }
                        throw new EmulationException("Error in TP0 parsing: session aborted", e);
                    }

                    LogTrace.Trace(this, "Return from parse routine - FML/RML: {0}/{1}", full_message_length, remaining_message_length);
                    LogTrace.Verbose(this, "Queue info: {0:info}", deque);

                    // Now unparsed data at this level exists. Therefore,
                    // stop parsing for a bit and let the next level up try to parse this data.
                    if (remaining_message_length == 0)
                    {
                        // When the layer above asks to stop, the loop stops with the deque locked;
                        // the next Parse goes on with the next message.
                        if ((potential_return != null) &&
                            (base.ParserOwner.PassMessageIn(potential_return) == true))
                        {
                            is_parse_in_progress = false;
                            full_message_length = 0;
                            deque.Lock();
                            break;
                        }
                        // Yields the rest of the time slice before the next message is checked.
                        Thread.Sleep(0);
                        is_parse_in_progress = false;
                        full_message_length = 0;
                    }
                    else
                    {
                        throw new EmulationException("Parse returned with RML length != 0");
                    }
                    // The owner is locked while its receive state is checked. Receiving restarts
                    // once the queued capacity, BufferSize times Count, is at most 8000. Example:
                    // two buffers of 4096 make 8192 and stay paused, while one such buffer
                    // restarts. Failures from the restart are ignored.
                    Monitor.Enter(base.ParserOwner);
                    try
                    {
                        if(base.ParserOwner.ReceiveIsPaused && deque.BufferSize * deque.Count <= 8000)
                        {
                            base.ParserOwner.RestartReceive();
                        }
                    }
                    catch(Exception)
                    {
                    }
                    finally
                    {
                        Monitor.Exit(base.ParserOwner);
                    }
                    // The lock is taken again before the next CheckForCompleteMessage, which
                    // expects it held.
                    deque.Lock();
                    is_deque_locked = true;
                }
            } catch (EmulationException ee) {
                // A refused header leaves the deque locked; it is released on the way out.
                if (is_deque_locked)
                    deque.Unlock();
                // Only the SSL alert case is rewritten, and only when the channel is not waiting
                // for SSL configuration. Every other emulation error is rethrown as it is.
                if (ee.Message == "Exception" && ee.InnerException.Message == "SSL Alert message")
                {
                    if(base.ParserOwner.State != EVDEVAN.Core.Net.NetEnums.SocketChannelState.SSL_CONFIGURATION_PENDING)
                    {
                        throw new EmulationException("Host expected an SSL instead of plain text connection");
                    }
                }
                throw ee;
            }
            LogTrace.Verbose(this, "Queue info: {0:info}", deque);
            // Leading buffers with nothing left to process are dropped while the lock is still
            // held, then the lock taken in the loop or at entry is released.
            while (deque.FirstQSB != null && (deque.FirstQSB.BytesToProcess <= 0))
            {
                LogTrace.Verbose(this, "Removing dead buffer: {0:info}  {1:info}", deque.FirstQSB, deque);
                deque.DeQueueWithoutLock();
            }
            
            deque.Unlock();
        }

        /// <summary>
        /// This function processes the TP0 CC message.
        /// </summary>
        public virtual void ProcessCc()
        {
            LogTrace.Trace(this, "TP0 Entered - FML/RML: {0}/{1}", full_message_length, remaining_message_length);

            // ConsumeHeader(6) then accounts for the command byte and these five bytes.
            base.Skip(5); // SRC-REF, DST-REF and Reason and the length byte.
            //Skip remaining of the OSI header
            ConsumeHeader(6);
            // Each option is a type byte, a length byte and len data bytes. ConsumeHeader(len + 2)
            // checks that the option fits in the header before its data is read. Example: with 9
            // header bytes left, one option of length 7 consumes all 9 and ends the loop.
            while (osi_header_len > 0)
            {
                TP0.OSIOpt x = (TP0.OSIOpt)base.Get8();
                byte len = base.Get8();
                ConsumeHeader(len + 1 + 1);
                switch (x)
                {
                    default:	// We don't recognize the option type, so just skip the data
                        // record.
                        base.Skip(len);
                        break;
                    case TP0.OSIOpt.Extended_Advanced_Options: // Extended advanced options
                        tp0_peer_sent_advanced_flag = true;
                        base.Skip(len);
                        break;
                    case TP0.OSIOpt.Extended_SPSO_Options:	// Extended security options
                        // The first data byte holds flag bits that say which optional parts follow
                        // within this option.
                        TP0.ESPOByte1Type spso = (TP0.ESPOByte1Type)base.Get8();
                        // len is counted down here, and what is left of the option is skipped at
                        // the end.
                        len--;    // byte 1 of ESPO
                        if ((spso & TP0.ESPOByte1Type.ESPSOB1Additional_Byte) != 0)
                        {
                            len--;
                            base.Get8();     // skip the additional byte.
                        }
                        tp0_SPSO = !((spso & TP0.ESPOByte1Type.ESPSOB1SPSO_Available) == 0);
                        if ((spso & TP0.ESPOByte1Type.ESPSOB1Security_Principal) != 0)
                        {
                            int name_len = base.Get8(); // byte1 security pr len
                            tp0_security_principal = base.GetString(name_len);
                            // The principal's characters and its length byte are removed from what
                            // remains to be skipped.
                            len -= (byte)(name_len + 1);
                        }
                        base.Skip(len);
                        break;
                    case TP0.OSIOpt.MaxTPDU:
                        // Only one data byte is read for this option.
                        base.Get8();
                        break;
                }
            }
            LogTrace.Trace(this, "TP0 Exiting - FML/RML: {0}/{1}", full_message_length, remaining_message_length);

        }
        public virtual void ProcessCr()
        {
            // This default remains when the CR carries no client type option.
            tp0_peer_client_type = "UTS Web Client";
            try
            {
                LogTrace.Trace(this, "TP0 Entered ProcessCr - FML/RML: {0}/{1}", full_message_length, remaining_message_length);
                // These five fixed bytes plus the command byte are the 6 header bytes consumed
                // next.
                GetU16();	// SDU (Service Def Unit) size
                GetU16(); // Source credit
                base.Get8();      // TPDU size
                                  //Process remaining of the OSI header
                ConsumeHeader(6);
                while (osi_header_len > 0)
                {
                    TP0.OSIOpt opt = (TP0.OSIOpt)base.Get8();
                    int len = base.Get8();
                    ConsumeHeader(len + 1 + 1);
                    switch (opt)
                    {
                        case TP0.OSIOpt.CallingTSAP:
                            base.Skip(len);
                            break;
                        case TP0.OSIOpt.CalledTSAP:
                            base.Skip(len);
                            break;
                        case TP0.OSIOpt.MaxTPDU:
                            base.Get8();
                            break;
                        // The first data byte is a flag set. Bit 0x04 means a GUID of exactly
                        // TP0.Guid_Length characters follows, and bit 0x08 means a client type
                        // string follows, prefixed by a length byte.
                        case TP0.OSIOpt.Extended_Advanced_Options:
                            tp0_peer_sent_advanced_flag = true;
                            if (len > 0)
                            {
                                byte val = base.Get8();
                                len--;
                                if ((val & 0x04) != 0)
                                {
                                    tp0_peer_guid = base.GetString(TP0.Guid_Length);
                                    len -= TP0.Guid_Length;
                                }
                                if ((val & 0x08) != 0)
                                {
                                    int client_type_length = base.Get8();
                                    tp0_peer_client_type = base.GetString(client_type_length);
                                    len -= client_type_length + 1;
                                }
                            }
                            // A negative remainder means the announced parts were longer than the
                            // option's declared length.
                            if (len < 0)
                            {
                                throw new EmulationException("Invalid protocol header: option length");
                            }
                            base.Skip(len);
                            break;
                        default:
                            base.Skip(len);
                            break;
                    }
                }
                if (tp0_peer_guid == null)
                {
                    // This placeholder ensures PeerGuid is non-null after any CR, including one
                    // from a peer without advanced options.
                    tp0_peer_guid = "00000000-0000-0000-0000-000000000000";
                }
                // Data after the OSI header may start a DTPX block. The second byte is read only
                // if the first matches DTPX_Ver. Entries are read until DTPX_EndX or the end of
                // the message. From and To entries carry a length-prefixed string, and any other
                // entry type is read as its type byte alone.
                if (base.Get8() == TP0.DTPX_Ver && base.Get8() == TP0.DTPX_Version)
                {
                    while (base.BytesToProcess != 0)
                    {
                        byte datetype = base.Get8();
                        if (datetype == TP0.DTPX_EndX)
                        {
                            break;
                        }
                        if (datetype == TP0.DTPX_From)
                        {
                            datetype = base.Get8();
                            calling_station = base.GetString(datetype);
                        }
                        else if (datetype == TP0.DTPX_To)
                        {
                            datetype = base.Get8();
                            called_station = base.GetString(datetype);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including a header length error, is wrapped so that Parse sees it
                // as coming from ProcessCr.
                throw new EmulationException("ProcessCr", e);
            }
        }
        public virtual QSBDeque ProcessDc()
        {

            LogTrace.Trace(this, "TP0 Entered - FML/RML: {0}/{1}", full_message_length, remaining_message_length);
            base.Skip(1); //Reason
            //Skip remaining of the OSI header
            osi_header_len -= 2;
            return (null);
        }
        public virtual QSBDeque ProcessDr()
        {
            int len = 0;
            LogTrace.Trace(this, "TP0 Entered - FML/RML: {0}/{1}", full_message_length, remaining_message_length);
            base.Skip(4); // GetBytesLen src/dst ref (6 is total OSI header length)
            // This covers the command byte and the four skipped reference bytes; the status byte
            // is consumed after it is read.
            ConsumeHeader(5);
            byte status = base.Get8();
            if (status == 0xe0)
            {
                peer_error_message = "HGS ";
            }
            else
            {
                // Example: status 0x80 gives "Peer disconnected; Status 80. ", and any extended
                // reason text is appended after it.
                peer_error_message = string.Format("Peer disconnected; Status {0:x02}. ", status);
            }

            ConsumeHeader(1);
            while (osi_header_len > 0)
            {
                TP0.OSIOpt x = (TP0.OSIOpt)base.Get8();
                len = base.Get8();
                ConsumeHeader(len + 1 + 1);
                if (x == TP0.OSIOpt.Extended_Disconnect_Reason)
                {
                    peer_error_message += base.GetString(len);
                }
                else
                {
                    base.Skip(len);
                }
            }
            return (null);
        }
        public virtual QSBDeque ProcessDt()
        {
            LogTrace.Verbose(this, "TP0 Entered - FML/RML: {0}/{1}", full_message_length, remaining_message_length);
            // Only the command byte is accounted for here. The message data stays in the deque,
            // and null is returned, so Parse passes nothing upward for it.
            osi_header_len--;
            return (null);
        }

        private void ConsumeHeader(int count)
        {
            // Rejecting a count larger than the header bytes left keeps options inside the
            // declared header, and makes the byte subtraction below unable to wrap.
            if (count > osi_header_len)
            {
                throw new EmulationException("Invalid protocol header: option length");
            }
            osi_header_len -= (byte)count;
        }

        private static EvdevanLogger LogTrace = LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
