/*
 * Wraps a queued byte buffer as a T27 client message and exposes it through the IClientMessage
 * contract, along with expedite, hold, restart and status-line values. The raw-byte and restart
 * constructors run Setup, which records expedite, clears hold and restart, and throws if the
 * buffer has no first item. The constructor that takes an existing deque and status bits skips
 * Setup, so its flags all stay false. The IFormattable ToString gives a short summary or a full
 * dump for logging.
 */
using System;
using System.Text;

using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol.Emulation.T27
{
#pragma warning disable 414

    public class T27ClientMessage : IClientMessage, IFormattable
    {
        private QSBDeque icm_message;
        private Int32 icm_status_line_bits;
        private bool icm_expedite_the_message;
        private bool icm_hold_output;
        private bool icm_restart_output;
        private bool icm_is_generated_message; // TMT-23176
        
        /// <summary>
        /// Each read returns the bytes the deque extracts for the current Length, which is the
        /// deque's byte count at that moment.
        /// </summary>
        byte[] IClientMessage.Bytes { get { return icm_message.ExtractBytesWithoutLock(Length); } }
        bool IClientMessage.Expedite { get { return this.icm_expedite_the_message; } }
        /// <summary>
        /// T27 client messages carry no function key, so this is fixed at zero.
        /// </summary>
        byte IClientMessage.FunctionKey { get { return 0; } }
        bool IClientMessage.HoldOutput { get { return this.icm_hold_output; } set { icm_hold_output = value; } }
        public bool IsGeneratedMessage { get { return this.icm_is_generated_message; } }
        public Int32 Length { get { return icm_message.QueueByteCount; } }
        QSBDeque IClientMessage.Message { get { return this.icm_message; } }

        bool IClientMessage.RestartOutput { get { return this.icm_restart_output; } set { icm_restart_output = value; } }
        public Int32 StatusLineBits { get { return icm_status_line_bits; } }

        private T27ClientMessage()
        {}

        public T27ClientMessage(bool restart)
        {
            this.icm_message = new QSBDeque(new byte[0]);
            this.Setup(false, false, false);
            // This is assigned after Setup because Setup clears the restart flag; setting it
            // earlier would lose it.
            this.icm_restart_output = restart;
        }

        public T27ClientMessage(QSBDeque the_message, Int32 the_status_line_bits)
        {
            // The deque is taken as given without running Setup, so an empty deque is not rejected
            // here and expedite, hold and restart keep their default of false.
            this.icm_message = the_message;
            this.icm_status_line_bits = the_status_line_bits;
        }

        public T27ClientMessage(byte[] the_text, bool expedite_flag, bool message_flag, bool group_flag) :
            this(the_text, expedite_flag, message_flag, group_flag, false, false)
        {}

        public T27ClientMessage(byte[] the_text, bool expedite_flag, bool message_flag, bool group_flag, bool sessionErrorMessage, bool isGeneratedMessage)
        {
            this.icm_message = new QSBDeque(the_text);
            this.Setup(expedite_flag, message_flag, group_flag);
            // Status bits start at zero, so after this OR they equal exactly 0x00200000, which
            // ToString prints in decimal as 2097152.
            this.icm_status_line_bits |= 0x00200000;
            this.icm_is_generated_message = isGeneratedMessage;
        }

        private void Setup(bool expedite_flag, bool message_flag, bool group_flag)
        {
            this.icm_expedite_the_message = expedite_flag;
            this.icm_restart_output = false;
            this.icm_hold_output = false;
            // The check runs after the flags are assigned, and an empty message fails with a plain
            // Exception that callers must catch.
            if (this.icm_message.FirstQI == null)
            { throw new Exception("Message is empty"); }
        }

        /// <summary>
        /// Dump a message for debugging purposes
        /// </summary>
        public string Dump()
        { return this.icm_message.ToString("Dump", null); }

        public string ToString(string the_format, IFormatProvider fp)
        {
            if (the_format != null)
            {
                // Lower-casing makes the prefix test case-insensitive, so both "DUMP" and "InfoX"
                // match.
                String lc_format = the_format.ToLower();

                if (lc_format.StartsWith("info") || lc_format.StartsWith("dump"))
                {
                    object[] info_vs = { this, this.Length, this.icm_expedite_the_message,
                    this.icm_hold_output, this.icm_restart_output, icm_status_line_bits};

                    // The capacity reserves the message length plus room for the header text.
                    StringBuilder sb = new StringBuilder(this.Length + 500);

                    // Placeholder {0} is this object, which formats through the parameterless
                    // ToString as "T27ClientMessage".
                    sb.AppendFormat("{0}\r\n" +
                      "      Length/Expedite/Hold/Restart/StatusLineBits:\r\n" +
                      "      {1}/{2}/{3}/{4}/{5}    ", info_vs);

                    if (lc_format.StartsWith("dump"))
                    {
                        // Only the dump prefix appends the deque's own dump after the header.
                        sb.Append(Dump());
                    }

                    return sb.ToString();
                }
                else
                {
                    return this.ToString();
                }
            }
            else
            {
                return this.ToString();
            }
        }

        public override string ToString()
        { return "T27ClientMessage"; }

#pragma warning restore 414
    }
}
