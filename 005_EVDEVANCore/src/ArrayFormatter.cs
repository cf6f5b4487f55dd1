using System.Text;

namespace EVDEVAN.Core
{
    public enum ArrayFormatterFormat
    {
        Hexadecimal
    }

    /// <summary>
    /// Turns byte arrays into text for the trace.
    /// </summary>
    public static class ArrayFormatter
    {
        /// <summary>
        /// Dumps the first length bytes, sixteen to a line, each line led by its offset.
        /// </summary>
        public static string Dump(byte[] the_array, ArrayFormatterFormat format, int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length && i < the_array.Length; i++)
            {
                if (i % 16 == 0)
                    sb.AppendFormat("\r\n      {0:X4}:", i);
                sb.AppendFormat(" {0:X2}", the_array[i]);
            }
            return sb.ToString();
        }
    }
}
