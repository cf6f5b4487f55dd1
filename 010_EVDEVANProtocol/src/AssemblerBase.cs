using System.Collections.Generic;
using System.Text;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
    /// <summary>
    /// Base of the assemblers: writes a frame into buffers that it queues on the deque for the
    /// sender. Room for a length known only later is reserved with Reserve and filled between
    /// ReserveFillStart and ReserveFillEnd; reservations nest last in, first out, and filling the
    /// outermost one ends the frame, so the next byte starts a new one.
    /// </summary>
    public abstract class AssemblerBase
    {
        protected readonly QSBDeque deque;
        private readonly IPAUser ab_owner;
        private readonly List<QSBuffer> ab_frame_buffers = new List<QSBuffer>();
        private readonly Stack<int> ab_reservations = new Stack<int>();
        private int ab_byte_count;
        private int ab_fill_position = -1;
        private bool ab_use_advanced_options;

        protected AssemblerBase(IPAUser the_calling_user, QSBDeque the_deque)
        {
            ab_owner = the_calling_user;
            deque = the_deque;
        }

        public IPAUser AssemblerOwner
        {
            get { return ab_owner; }
        }

        /// <summary>
        /// The bytes of the frame being built, reserved ones included.
        /// </summary>
        public int ByteCount
        {
            get { return ab_byte_count; }
        }

        /// <summary>
        /// Send the extended (advanced) options in connection requests.
        /// </summary>
        public bool UseAdvancedOptions
        {
            get { return ab_use_advanced_options; }
            set { ab_use_advanced_options = value; }
        }

        /// <summary>
        /// Completes the frame (its lengths) before it is sent.
        /// </summary>
        public virtual void FixUp()
        {
        }

        protected void Put8(byte the_byte)
        {
            int size = deque.BufferSize;
            if (ab_fill_position >= 0)
            {
                ab_frame_buffers[ab_fill_position / size].Bytes[ab_fill_position % size] = the_byte;
                ab_fill_position++;
                return;
            }
            if (ab_byte_count % size == 0)
            {
                ab_frame_buffers.Add(new QSBuffer(size));
                deque.EnQueue(ab_frame_buffers[ab_frame_buffers.Count - 1]);
            }
            QSBuffer last = ab_frame_buffers[ab_frame_buffers.Count - 1];
            last.Bytes[ab_byte_count % size] = the_byte;
            last.EndFill(ab_byte_count % size + 1);
            ab_byte_count++;
        }

        /// <summary>Big-endian.</summary>
        protected void Put16(short the_value)
        {
            PutU16((ushort)the_value);
        }

        /// <summary>Big-endian.</summary>
        protected void PutU16(ushort the_value)
        {
            Put8((byte)(the_value >> 8));
            Put8((byte)the_value);
        }

        protected void PutString(string the_string)
        {
            CopyBytes(Encoding.ASCII.GetBytes(the_string));
        }

        /// <summary>
        /// A length byte, then the string's bytes.
        /// </summary>
        protected void PutBytesWithLen8(string the_string)
        {
            Put8((byte)the_string.Length);
            PutString(the_string);
        }

        protected void CopyBytes(byte[] the_bytes)
        {
            foreach (byte the_byte in the_bytes)
                Put8(the_byte);
        }

        /// <summary>
        /// Keeps count bytes for ReserveFillStart to fill later.
        /// </summary>
        protected void Reserve(int count)
        {
            ab_reservations.Push(ab_byte_count);
            for (int i = 0; i < count; i++)
                Put8(0);
        }

        /// <summary>
        /// The bytes put from here until ReserveFillEnd go into the last reservation.
        /// </summary>
        protected void ReserveFillStart()
        {
            ab_fill_position = ab_reservations.Pop();
        }

        protected void ReserveFillEnd()
        {
            ab_fill_position = -1;
            if (ab_reservations.Count == 0)
            {
                ab_frame_buffers.Clear();
                ab_byte_count = 0;
            }
        }
    }
}
