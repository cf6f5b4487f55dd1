using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace EVDEVAN.Core.Queue
{
    /// <summary>
    /// A queue of QSBuffers read as one stream of bytes: reads run across buffer boundaries and
    /// leave read-out buffers in place until they are dequeued; writes go to the last buffer and
    /// add a new one of BufferSize when it is full. Lock/Unlock guard it for callers that do
    /// several steps at once; the WithoutLock calls are for such callers.
    /// </summary>
    public class QSBDeque : IFormattable
    {
        private readonly LinkedList<QSBuffer> qsbd_buffers = new LinkedList<QSBuffer>();
        private readonly object qsbd_lock = new object();
        private readonly int qsbd_buffer_size;
        private bool qsbd_fill_ended;

        public QSBDeque(int the_buffer_size)
        {
            qsbd_buffer_size = the_buffer_size;
        }

        /// <summary>
        /// A deque holding the_bytes as its one buffer.
        /// </summary>
        public QSBDeque(byte[] the_bytes) : this(Math.Max(the_bytes.Length, 1))
        {
            if (the_bytes.Length > 0)
                qsbd_buffers.AddLast(new QSBuffer(the_bytes));
        }

        /// <summary>
        /// The size of each buffer that writing or receiving adds.
        /// </summary>
        public int BufferSize
        {
            get { return qsbd_buffer_size; }
        }

        public int Count
        {
            get { return qsbd_buffers.Count; }
        }

        public QSBuffer FirstQSB
        {
            get { return qsbd_buffers.First == null ? null : qsbd_buffers.First.Value; }
        }

        /// <summary>
        /// The first queued item: the same buffer as FirstQSB.
        /// </summary>
        public QSBuffer FirstQI
        {
            get { return FirstQSB; }
        }

        /// <summary>
        /// The bytes not read yet, over all buffers.
        /// </summary>
        public int QueueBytesToProcess
        {
            get
            {
                int count = 0;
                foreach (QSBuffer buffer in qsbd_buffers)
                    count += buffer.BytesToProcess;
                return count;
            }
        }

        /// <summary>
        /// The data bytes held, read or not, over all buffers.
        /// </summary>
        public int QueueByteCount
        {
            get
            {
                int count = 0;
                foreach (QSBuffer buffer in qsbd_buffers)
                    count += buffer.DataLength;
                return count;
            }
        }

        public void Lock()
        {
            Monitor.Enter(qsbd_lock);
        }

        public void Unlock()
        {
            Monitor.Exit(qsbd_lock);
        }

        public void EnQueue(QSBuffer the_buffer)
        {
            lock (qsbd_lock)
            {
                qsbd_buffers.AddLast(the_buffer);
            }
        }

        /// <summary>
        /// Takes the first buffer off the queue; null when the queue is empty.
        /// </summary>
        public QSBuffer DeQueue()
        {
            lock (qsbd_lock)
            {
                return DeQueueWithoutLock();
            }
        }

        public QSBuffer DeQueueWithoutLock()
        {
            QSBuffer first = FirstQSB;
            if (first != null)
                qsbd_buffers.RemoveFirst();
            return first;
        }

        public void Clear()
        {
            lock (qsbd_lock)
            {
                qsbd_buffers.Clear();
            }
        }

        /// <summary>
        /// Reads the next byte; throws InvalidOperationException when none is left.
        /// </summary>
        public byte GetByte()
        {
            foreach (QSBuffer buffer in qsbd_buffers)
            {
                if (buffer.BytesToProcess > 0)
                    return buffer.Read();
            }
            throw new InvalidOperationException("No bytes left to process in the queue");
        }

        public byte[] GetBytes(int count)
        {
            if (count > QueueBytesToProcess)
                throw new InvalidOperationException(string.Format("{0} bytes asked for, {1} left in the queue", count, QueueBytesToProcess));
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
                result[i] = GetByte();
            return result;
        }

        /// <summary>
        /// The byte index places past the next one to read, without reading anything.
        /// </summary>
        public byte GetByteLookAHead(int index)
        {
            foreach (QSBuffer buffer in qsbd_buffers)
            {
                if (index < buffer.BytesToProcess)
                    return buffer.Peek(index);
                index -= buffer.BytesToProcess;
            }
            throw new InvalidOperationException("Look ahead past the end of the queue");
        }

        public void Skip(int count)
        {
            GetBytes(count);
        }

        public byte[] ExtractBytes(int count)
        {
            lock (qsbd_lock)
            {
                return ExtractBytesWithoutLock(count);
            }
        }

        public byte[] ExtractBytesWithoutLock(int count)
        {
            return GetBytes(count);
        }

        public void PutByte(byte the_byte)
        {
            QSBuffer last = qsbd_buffers.Last == null ? null : qsbd_buffers.Last.Value;
            if (last == null || last.IsFull || qsbd_fill_ended)
            {
                last = new QSBuffer(qsbd_buffer_size);
                qsbd_buffers.AddLast(last);
                qsbd_fill_ended = false;
            }
            last.Write(the_byte);
        }

        public void PutBytes(byte[] the_bytes)
        {
            foreach (byte the_byte in the_bytes)
                PutByte(the_byte);
        }

        /// <summary>
        /// Ends the current fill: the next byte written starts a new buffer.
        /// </summary>
        public void EndFill()
        {
            qsbd_fill_ended = true;
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>
        /// "info": buffer count and byte counts; "dump": the same and every buffer in hex.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("QSBDeque Buffers/Bytes/Left: {0}/{1}/{2}", Count, QueueByteCount, QueueBytesToProcess);
            if (format != null && format.StartsWith("dump", StringComparison.OrdinalIgnoreCase))
            {
                foreach (QSBuffer buffer in qsbd_buffers)
                    sb.Append("\r\n   ").Append(buffer.ToString(format, formatProvider));
            }
            return sb.ToString();
        }
    }
}
