/*
 * Fixed bytes and escape sequences for UTS device output; DeviceBase joins UTS_xy_full,
 * UTS_ins_line and UTS_del_line into its scroll sequences and then patches row bytes in clones of
 * them.
 */
using EVDEVAN.Core;

namespace EVDEVAN.Protocol.Emulation.UTS
{
    public class UTSCodes
    {
        /// <summary>
        /// UTS_rs aliases this constant, so both names give the byte 30 that DeviceBase writes
        /// before each auxiliary transfer string during scrolling.
        /// </summary>
        public const byte SOE = 30;
        public const byte UTS_rs = SOE;
        public const byte UTS_esc = EVDEVANMisc.ESC;
        public const byte UTS_sp = EVDEVANMisc.BLANK;
        public const byte UTS_cr = 0x0D;
        public const byte UTS_em = 0x19;
        public const byte UTS_us = 0x1F;
        public const byte UTSHIC_DI = U1Codes.HIC_DI;
        public const byte UTSHIC_DID = U1Codes.HIC_DID;
        public const byte UTSHIC_ZONE = U1Codes.HIC_ZONE;

        /// <summary>
        /// Static readonly fixes only the array reference. Any write to an element reaches every
        /// user of the array, so code that patches bytes must clone first, as ScrollLine does.
        /// </summary>
        public static readonly byte[] UTS_del_line = new[] {EVDEVANMisc.ESC, EVDEVANMisc.CHAR_k};
        public static readonly byte[] UTS_ers_dsp = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_M };
        public static readonly byte[] UTS_ers_eol = new[] {EVDEVANMisc.ESC, EVDEVANMisc.CHAR_b};
        public static readonly byte[] UTS_ers_var = new[] {EVDEVANMisc.ESC, EVDEVANMisc.CHAR_a};
        /// <summary>
        /// Holds the same 0x1F value as UTS_us, and it is also the first byte of UTS_fcc_full.
        /// </summary>
        public static readonly byte[] UTS_fcc = new[] {(byte) 0x1f};
        public static readonly byte[] UTS_fcc_full = new[] {(byte) 0x1f, (byte) 0x00, (byte) 0x00, (byte) 0x00, (byte) 0x00};
        public static readonly byte[] UTS_home = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_e };
        public static readonly byte[] UTS_ins_line = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_j };
        public static readonly byte[] UTS_print = new[] {(byte) 0x12};
        public static readonly byte[] UTS_print_trans = new[] { EVDEVANMisc.ESC, (byte) 0x12 };
        public static readonly byte[] UTS_scan_down = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_i };
        public static readonly byte[] UTS_scan_left = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_g };
        public static readonly byte[] UTS_scan_right = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_h };
        public static readonly byte[] UTS_scan_up = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_f };
        public static readonly byte[] UTS_xfer_changed = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_E };
        public static readonly byte[] UTS_xfer_variable = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_F };

        public static readonly byte[] UTS_xy = new[] { EVDEVANMisc.ESC, (byte) 0xb };
        /// <summary>
        /// These five bytes are copied into the scroll sequences. ScrollLine writes the target row
        /// plus 32 over index 2 of each copy, so row 4 gives 36. Index 3 keeps its BLANK value.
        /// </summary>
        public static readonly byte[] UTS_xy_full = new[] {EVDEVANMisc.ESC, (byte) 0xb, EVDEVANMisc.BLANK, EVDEVANMisc.BLANK, (byte) 0x0f};
        public static readonly byte[] UTS_unlock = new[] { EVDEVANMisc.ESC, EVDEVANMisc.CHAR_L };

        public static readonly byte[] UTS_FCC_voff = new[] { EVDEVANMisc.CHAR_M, EVDEVANMisc.AT_SIGN };
        public static readonly byte[] UTS_FCC_normal = new[] { EVDEVANMisc.AT_SIGN, EVDEVANMisc.AT_SIGN };

        public static readonly byte UTS_deselect_did = 0x72;
    }
}
