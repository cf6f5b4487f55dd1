/*
 * Wraps one finished UTS message for the client: the bytes sit in a QSBDeque, and the flags and
 * values around it say how to send it (expedite, end of message, end of group, hold and restart
 * output, function key, DID and auxiliary status). Every public constructor runs Setup, which
 * resets hold and restart to false and rejects a null queue. The byte[] properties hold fixed UTS
 * escape sequences that the device classes put ahead of or around display output.
 */
using System;
using System.Collections;
using System.Text;

using EVDEVAN.Core;
using EVDEVAN.Core.Log4Net;
using EVDEVAN.Core.Queue;
using EVDEVAN.Protocol;
using EVDEVAN.Protocol.Emulation.UTS;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    /// <summary>
    /// Class that encapsilates an UTSclientMessage.  
    /// 
    /// An instance holds a finished UTS message - ready to send the client, including all meta-information such 
    /// as holdoutput/restartoutput flags and expedite/emi/dtpxeco/eot and the function key (hence the name)
    /// 
    /// In addition, the class provides constant byte[] various useful UTS byte sequences (clearscreen, for example)
    /// 
    /// </summary>
    public class UTSClientMessage : EVDEVAN.Protocol.IClientMessage, IFormattable
    {
        //The bytes themselves are in a Q...

        private QSBDeque message;

        /// <summary>
        /// Settable through AuxStatus; the formatted dump prints it as the last field.
        /// </summary>
        internal DeviceDefs.AuxStatus_Type aux_status;
        internal byte did;

        internal byte function_key;
        /// <summary>
        /// Reported as EMI and EGI; both are set only through the constructors by way of Setup.
        /// </summary>
        internal bool end_of_message, end_of_group;
        internal bool icm_expedite_the_message;
        /// <summary>
        /// Setup sets both to false; the restart constructor then overrides icm_restart_output.
        /// </summary>
        internal bool icm_hold_output, icm_restart_output;
        /// <summary>
        /// Left false unless the five-argument byte[] constructor supplies it.
        /// </summary>
        private bool icm_is_generated_message;

        public DeviceDefs.AuxStatus_Type AuxStatus { get { return this.aux_status; } set { this.aux_status = value; } }
        /// <summary>
        /// Reads exactly Length bytes from the queue, where Length is the queue's current byte
        /// count.
        /// </summary>
        public byte[] Bytes { get { return this.message.ExtractBytesWithoutLock(this.Length); } }
        public byte Did { get { return this.did; } set { this.did = value; } }
        public bool EGI { get { return this.end_of_group; } }
        public bool EMI { get { return this.end_of_message; } }
        public bool Expedite { get { return this.icm_expedite_the_message; } }
        public byte FunctionKey { get { return this.function_key; } set { this.function_key = value; } }
        public bool HoldOutput { get { return this.icm_hold_output; } set { this.icm_hold_output = value; } }
        public bool IsGeneratedMessage { get { return this.icm_is_generated_message; } }
        public int Length { get { return this.message.QueueByteCount; } }

        public QSBDeque Message { get { return this.message; } }
        public bool RestartOutput { get { return this.icm_restart_output; } set { this.icm_restart_output = value; } }

        /// <summary>
        /// The same bytes as UTS_Home followed by UTS_Ers_Dsp: home the cursor, then erase the
        /// display. NewPage sends this when erase_display is true.
        /// </summary>
        public static readonly byte[] UTS_ClearScreen = new byte[] { 0x1B, 0x65, 0x1B, 0x4D };
        public static readonly byte[] UTS_CursorPos = new byte[] { 0x1B, 0x0B, 0x20, 0x20, 0x0F };
        public static readonly byte[] UTS_Ers_Dsp = new byte[] { 0x1B, 0x4D };
        public static readonly byte[] UTS_Home = new byte[] { 0x1B, 0x65 };
        public static readonly byte[] UTS_Unlock = new byte[] { 0x1B, 0x4C };
        
        //particularly used for an empty message	
        public UTSClientMessage(bool restart)
        {
            // An empty queue rather than null, so Setup does not throw and the message is valid
            // with no text.
            this.message = new QSBDeque(new byte[0]); 
            Setup(false, false, false); 
            // This must come after Setup, because Setup resets icm_restart_output to false.
            this.icm_restart_output = restart;
        }

        //all params specified
        public UTSClientMessage(EVDEVAN.Core.Queue.QSBDeque the_message, bool expedite_flag, bool message_flag, bool group_flag)
        {
            this.message = the_message; 
            Setup(expedite_flag, message_flag, group_flag);
        }

        //all params specified
        public UTSClientMessage(byte[] the_text, bool expedite_flag, bool message_flag, bool group_flag)
        {
            this.message = new QSBDeque(the_text); 
            Setup(expedite_flag, message_flag, group_flag);
        }

        //all params specified
        public UTSClientMessage(byte[] the_text, bool expedite_flag, bool message_flag, bool group_flag, bool isGeneratedMessage)
        {
            this.message = new QSBDeque(the_text); 
            Setup(expedite_flag, message_flag, group_flag);
            this.icm_is_generated_message = isGeneratedMessage;
        }

        /// <summary>
        /// Leaves message null and skips Setup, so none of the public properties can read the queue
        /// from an instance made this way.
        /// </summary>
        private UTSClientMessage() { }

        public string Dump()
        {
            return this.Message.ToString("Dump", null);
        }

        private void Setup(bool expedite_flag, bool message_flag, bool group_flag)
        {
            this.icm_expedite_the_message = expedite_flag;
            this.end_of_message = message_flag;
            this.end_of_group = group_flag;
            //Defaults.
            this.icm_restart_output = false;
            this.icm_hold_output = false;

            // The flags are assigned before this check, but the exception still stops
            // construction, so no caller receives a message without a queue.
            if (this.message == null)
                throw new Exception("UTSClientMessage created without a message queue");
        }

        ///<summary>Override ToString and formatting to print out a nice message.</summary>
        public override string ToString()
        {
            return "UTSClientMessage";
        }

        public string ToString(string the_format, IFormatProvider fp)
        {
            // A null format gives the plain name "UTSClientMessage".
            if (the_format == null)
                return ToString();
            else
            {
                var sb = new StringBuilder(this.Length + 500);
                // The match is case-insensitive and by prefix. Any text that starts with "info"
                // gives the header line. Any text that starts with "dump" gives the header plus
                // the queue dump. Any other text gives "Unknown format".
                var format = the_format.ToLower();
                if (format.StartsWith("info") || format.StartsWith("dump"))
                {
                    // The {0} argument is this instance; it has no format specifier, so it prints
                    // "UTSClientMessage" and does not recurse into the dump.
                    sb.AppendFormat("{0}\r\n      Length/DID/FKey/Expedite/Hold/Restart/EMI/EGI/Aux:\r\n      {1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}/{9}    ",
                                    this, Length, did, function_key, Expedite, HoldOutput, RestartOutput, end_of_message, end_of_group, aux_status);
                    if (format.StartsWith("dump")) sb.Append(Dump()); 
                }
                else
                {
                    sb.Append("Unknown format");
                }
                return sb.ToString();
            }
        }
    }
}
