using System.Text;

namespace EVDEVAN.Core
{
    public static class ByteArrayFormater
    {
        /// <summary>
        /// The string's characters as single bytes (ASCII).
        /// </summary>
        public static byte[] FromASCIIString(string the_string)
        {
            return Encoding.ASCII.GetBytes(the_string);
        }
    }
}
