using System;

namespace EVDEVAN.Core.Queue
{
    /// <summary>
    /// One buffer of a QSBDeque: the bytes, how many of them hold data, and how many of those
    /// have been read. A socket fills it; a parser reads it.
    /// </summary>
    public class QSBuffer : IFormattable
    {
        private readonly byte[] qsb_bytes;
        private int qsb_data_length;
        private int qsb_read_position;

        /// <summary>
        /// An empty buffer of the given capacity.
        /// </summary>
        public QSBuffer(int size)
        {
            qsb_bytes = new byte[size];
        }

        /// <summary>
        /// A buffer holding all of the_bytes as data.
        /// </summary>
        public QSBuffer(byte[] the_bytes) : this(the_bytes, the_bytes.Length)
        {
        }

        /// <summary>
        /// A buffer holding the first the_length bytes of the_bytes as data.
        /// </summary>
        public QSBuffer(byte[] the_bytes, int the_length)
        {
            qsb_bytes = the_bytes;
            qsb_data_length = the_length;
        }

        public byte[] Bytes
        {
            get { return qsb_bytes; }
        }

        public int DataLength
        {
            get { return qsb_data_length; }
        }

        /// <summary>
        /// The data bytes not read yet.
        /// </summary>
        public int BytesToProcess
        {
            get { return qsb_data_length - qsb_read_position; }
        }

        internal bool IsFull
        {
            get { return qsb_data_length == qsb_bytes.Length; }
        }

        /// <summary>
        /// Ends a fill done straight into Bytes: the first the_length bytes are data.
        /// </summary>
        public void EndFill(int the_length)
        {
            qsb_data_length = the_length;
        }

        internal byte Read()
        {
            return qsb_bytes[qsb_read_position++];
        }

        internal byte Peek(int offset)
        {
            return qsb_bytes[qsb_read_position + offset];
        }

        internal void Write(byte the_byte)
        {
            qsb_bytes[qsb_data_length++] = the_byte;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>
        /// "info": data length, bytes left and capacity; "dump": the same and the data in hex.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            string info = string.Format("QSBuffer Length/Left/Size: {0}/{1}/{2}", qsb_data_length, BytesToProcess, qsb_bytes.Length);
            if (format != null && format.StartsWith("dump", StringComparison.OrdinalIgnoreCase))
                return info + ArrayFormatter.Dump(qsb_bytes, ArrayFormatterFormat.Hexadecimal, qsb_data_length);
            return info;
        }
    }
}
