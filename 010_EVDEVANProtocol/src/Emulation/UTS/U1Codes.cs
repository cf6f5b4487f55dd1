namespace EVDEVAN.Protocol.Emulation.UTS
{
    /// <summary>
    /// The INT-1 host codes under the names Int1Parser reads them by. Where Int1 holds the same
    /// code under another name the value is Int1's. Names with no counterpart in Int1: the
    /// display, data-transfer, device assign/unassign and load-end commands take the Int1 command
    /// of the same role (OUT, INP, ASGC, FREE, IARE); NUL, XON and XOFF their ASCII values; the cursor commands
    /// (POS, XYI, CLEARDISP, CLEAROWN) Int1's POS codes and the scans the free codes beside
    /// them; ERSANDEOL Int1's CL (clear line); the rest unused codes of the command range, so
    /// that no two codes in one of the parser's switches are equal. UTSHIC_ZP_LEN_MSK is the
    /// length half of a zone parameter byte, the complement of its mask.
    /// </summary>
    public static class U1Codes
    {
        public const byte HIC_NUL = 0x00;
        public const byte HIC_XON = 0x11;
        public const byte HIC_XOFF = 0x13;

        public const byte HIC_CMPLT = Int1.HIC_END;
        public const byte HIC_DATA_XFER = Int1.HIC_INP;
        public const byte HIC_OFF = Int1.HIC_READP;
        public const byte HIC_ON = Int1.HIC_WRTP;
        public const byte HIC_RESET = Int1.HIC_RESET;
        public const byte HIC_DL_XFER_START = Int1.HIC_DC;
        public const byte HIC_DL_XFER_END = Int1.HIC_IARE;
        public const byte HIC_DISPLAY = Int1.HIC_OUT;
        public const byte HIC_DEV_ASSIGN = Int1.HIC_ASGC;
        public const byte HIC_DEV_UNASSIGN = Int1.HIC_FREE;

        public const byte HIC_DI = Int1.HIC_DI;
        public const byte HIC_DID = Int1.HIC_DID;
        public const byte HIC_ZONE = Int1.HIC_ZONE;
        public const byte HIC_DP = Int1.HIC_DP;
        public const byte HIC_SECR = Int1.HIC_SECR;
        public const byte HIC_FA_SEC = Int1.HIC_FASEC;

        public const byte HIC_TEXT8 = Int1.HIC_TEXT;
        public const byte HIC_TEXT16 = Int1.HIC_TEXTL;
        public const byte HIC_PAD = Int1.HIC_PAD;
        public const byte HIC_ERIANDEOL = Int1.HIC_ERI;
        public const byte HIC_EMIANDEOM = Int1.HIC_EMI;
        public const byte HIC_EGIANDEOM = Int1.HIC_EGI;
        public const byte HIC_NPAGEDATA = Int1.HIC_NP;
        public const byte HIC_ERSANDEOL = Int1.HIC_CL;

        public const byte HIC_POS = Int1.HIC_POSA;
        public const byte HIC_XYI = Int1.HIC_POSI;
        public const byte HIC_CLEARDISP = Int1.HIC_POSJ;
        public const byte HIC_CLEAROWN = Int1.HIC_POSK;
        public const byte HIC_SCANUP = 0xE2;
        public const byte HIC_SCANDOWN = 0xE3;
        public const byte HIC_SCANLEFT = 0xE4;
        public const byte HIC_SCANRIGHT = 0xE5;

        public const byte HIC_FILLSTDIN = 0x83;
        public const byte HIC_NOP = 0x84;
        public const byte HIC_PADORXOFF = 0x85;
        public const byte HIC_ERIEOS = 0x91;
        public const byte HIC_FPAGEDATA = 0xB0;

        public const byte UTSHIC_ZP = Int1.HIC_ZP;
        public const byte UTSHIC_ZP_MSK = Int1.HIC_ZP_mask;
        public const byte UTSHIC_ZP_LEN_MSK = 0x0F;
        public const byte UTSHIC_NL = Int1.HIC_SPACE_base;
        public const byte UTSHIC_NL_MSK = Int1.HIC_SPACE_mask;
    }
}
