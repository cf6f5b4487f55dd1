using System;
using System.Text;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
    /// <summary>
    /// Base of the parsers: reads one message at a time from the deque that the socket fills.
    /// full_message_length is the length of the message found by CheckForCompleteMessage, and
    /// remaining_message_length counts down with every byte read, so a handler has used up its
    /// message when it reaches zero.
    /// </summary>
    public abstract class ParserBase
    {
        protected readonly QSBDeque deque;
        protected bool is_parse_in_progress;
        protected bool is_header_validated;
        protected int full_message_length;
        protected int remaining_message_length;
        private readonly IPAUser pb_owner;

        protected ParserBase(IPAUser the_calling_user, QSBDeque the_deque)
        {
            pb_owner = the_calling_user;
            deque = the_deque;
        }

        public IPAUser ParserOwner
        {
            get { return pb_owner; }
        }

        /// <summary>
        /// The bytes of the current message not read yet.
        /// </summary>
        protected internal int BytesToProcess
        {
            get { return remaining_message_length; }
        }

        /// <summary>
        /// True when a whole message is queued and its parse has started.
        /// </summary>
        public virtual bool CheckForCompleteMessage()
        {
            return false;
        }

        /// <summary>
        /// Parses every complete message queued.
        /// </summary>
        public virtual void Parse()
        {
        }

        protected internal byte Get8()
        {
            remaining_message_length--;
            return deque.GetByte();
        }

        protected internal short Get16()
        {
            return (short)GetU16();
        }

        protected internal ushort GetU16()
        {
            int high = Get8();
            return (ushort)((high << 8) | Get8());
        }

        protected internal string GetString(int length)
        {
            return Encoding.ASCII.GetString(ExtractBytesWithoutLock(length));
        }

        protected internal void Skip(int count)
        {
            remaining_message_length -= count;
            deque.Skip(count);
        }

        /// <summary>
        /// The byte index places past the next one, without reading it.
        /// </summary>
        protected internal byte Get8LookAHead(int index)
        {
            return deque.GetByteLookAHead(index);
        }

        protected internal byte[] ExtractBytesWithoutLock(int count)
        {
            remaining_message_length -= count;
            return deque.ExtractBytesWithoutLock(count);
        }

        /// <summary>
        /// Reads count bytes into the_bytes from offset on, and returns the_bytes.
        /// </summary>
        protected internal byte[] ExtractBytesWithoutLock(byte[] the_bytes, int offset, int count)
        {
            Array.Copy(ExtractBytesWithoutLock(count), 0, the_bytes, offset, count);
            return the_bytes;
        }

        /// <summary>
        /// Copies the rest of the message into the_message from offset on.
        /// </summary>
        protected internal void ExtractMessage(byte[] the_message, int offset)
        {
            byte[] rest = ExtractBytesWithoutLock(remaining_message_length);
            Array.Copy(rest, 0, the_message, offset, rest.Length);
        }
    }
}
