/*
 * Holds constants and enums for building and reading TP0 transport packets. It has a private
 * constructor and only static members, so it is used through the type name alone. OSICmd values
 * are the ISO 8073 TPDU codes.
 */
using System;
using System.Security.Cryptography;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
    public class TP0
    {
        private TP0()
        {
        }

        /// <summary>
        /// The logger is resolved once and keyed by this declaring type through reflection.
        /// </summary>
        protected static EVDEVAN.Core.Log4Net.EvdevanLogger LogTrace =
            EVDEVAN.Core.Log4Net.LoggerManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 36 is the length of a GUID in hyphenated text form: 32 hex digits plus 4 hyphens.
        /// </summary>
        public static readonly int Guid_Length = 36;


        internal enum TP0Values
        {
            Header_Version = 0x3
        }

        internal enum OSIOpt
        {
            AuxInfo = 0xE0,
            CallingTSAP = 0xC1,
            CalledTSAP = 0xC2,
            /// <summary>
            /// Shares 0xC1 with CallingTSAP, so the two compare equal and ToString may return
            /// either name.
            /// </summary>
            InvalidTPDU = 0xC1,
            MaxTPDU = 0xC0,
            PerTPDU = 0xF0,
            Extended_Advanced_Options = 0x3f,
            Extended_SPSO_Options = 0x3e,
            Extended_Disconnect_Reason = 0x3c
        }
        [Flags]
        internal enum ESPOByte1Type { ESPSOB1Additional_Byte=0x01, ESPSOB1SPSO_Available=0x02, ESPSOB1Security_Principal=0x04 }
        [Flags]
        internal enum ESPOByte2Type { ESPSOB2Additional_byte=0x01 }
        /// <summary>
        /// Each member is a single bit, so members combine by OR; Gaberiel with Guid gives 0x06.
        /// </summary>
        [Flags]
        internal enum EAObyte1Type { EAOB1Additional_byte = 0x01, EAOB1Gaberiel = 0x02, EAOB1Guid = 0x04, EAOB1ClientType = 0x08, EAOB1UseingSPSO = 0x10 }
        [Flags]
        internal enum EAObyte2Type { EAOB2Additional_byte = 0x01 }

        public enum OSICmd
        {
            Cr = 0xE0,
            Cc = 0xD0,
            Dr = 0x80,
            Dc = 0xC0,
            Dt = 0xF0,
            Ed = 0x10,
            Ak = 0x60,
            Ea = 0x20,
            Rj = 0x50,
            Er = 0x70
        }

        public static readonly byte tp0_header_version = 0x3;
        /// <summary>
        /// Unlike the other fields, this one is writable, so any code can change it for the whole
        /// process.
        /// </summary>
        public static int tp0_local = 0;
        

        public static readonly byte DTPX_Version = 1;
        public static readonly byte DTPX_Ver =  1;
        public static readonly byte DTPX_EndX =  0x8E;
        public static readonly byte DTPX_AUf =  0xC8;
        public static readonly byte DTPX_AUc =  0xC4;
        public static readonly byte DTPX_AUl =  0xC2;
        public static readonly byte DTPX_To =  0xF1;
        public static readonly byte DTPX_From =  0xF2;
    }
}
