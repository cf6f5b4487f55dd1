namespace EVDEVAN.Core
{
    /// <summary>
    /// Byte constants and bit helpers shared by the terminal protocols.
    /// </summary>
    public static class EVDEVANMisc
    {
        public const byte ESC = 0x1b;
        public const byte BLANK = 0x20;
        public const byte AT_SIGN = 0x40;
        public const byte CHAR_E = (byte)'E';
        public const byte CHAR_F = (byte)'F';
        public const byte CHAR_L = (byte)'L';
        public const byte CHAR_M = (byte)'M';
        public const byte CHAR_a = (byte)'a';
        public const byte CHAR_b = (byte)'b';
        public const byte CHAR_e = (byte)'e';
        public const byte CHAR_f = (byte)'f';
        public const byte CHAR_g = (byte)'g';
        public const byte CHAR_h = (byte)'h';
        public const byte CHAR_i = (byte)'i';
        public const byte CHAR_j = (byte)'j';
        public const byte CHAR_k = (byte)'k';

        /// <summary>The byte with only bit bitNum set: 7 gives 0x80.</summary>
        public static byte ByteBitOf(byte bitNum)
        {
            return (byte)(1 << bitNum);
        }

        /// <summary>The byte with the low bitCount bits set: 4 gives 0x0F.</summary>
        public static byte ByteMaskOf(byte bitCount)
        {
            return (byte)((1 << bitCount) - 1);
        }

        /// <summary>The int with only bit bitNum set.</summary>
        public static int IntBitOf(byte bitNum)
        {
            return 1 << bitNum;
        }
    }
}
